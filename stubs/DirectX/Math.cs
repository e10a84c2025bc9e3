// Stand-in for Managed DirectX 9 (Microsoft.DirectX): the vector and matrix math that Program
// calls, computed for real in Direct3D's left-handed, row-vector convention.
using System;
using System.IO;

namespace Microsoft.DirectX
{
    public struct Vector2
    {
        public float X, Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static Vector2 operator *(Vector2 v, float f)
        {
            return new Vector2(v.X * f, v.Y * f);
        }
    }

    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static Vector3 operator *(Vector3 v, float f)
        {
            return new Vector3(v.X * f, v.Y * f, v.Z * f);
        }

        public float Length()
        {
            return (float)Math.Sqrt(Dot(this, this));
        }

        public void Scale(float f)
        {
            this = this * f;
        }

        public void Normalize()
        {
            this = this * (1f / Length());
        }

        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        /// <summary>
        /// In this stub Dot is internal. In Managed DirectX, Vector3.Dot is a public static method.
        /// </summary>
        internal static float Dot(Vector3 a, Vector3 b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        /// <summary>
        /// Maps a point in viewport pixels and depth back into object space through the inverse of
        /// world * view * projection.
        /// </summary>
        public static Vector3 Unproject(Vector3 v, Direct3D.Viewport viewport, Matrix projection, Matrix view, Matrix world)
        {
            float[] m = Matrix.Invert((world * view * projection).ToArray());
            float[] p = {
                (v.X - viewport.X) / viewport.Width * 2f - 1f,
                1f - (v.Y - viewport.Y) / viewport.Height * 2f,
                (v.Z - viewport.MinZ) / (viewport.MaxZ - viewport.MinZ),
                1f };
            float[] r = new float[4];
            for (int c = 0; c < 4; c++)
                for (int k = 0; k < 4; k++)
                    r[c] += p[k] * m[k * 4 + c];
            return new Vector3(r[0] / r[3], r[1] / r[3], r[2] / r[3]);
        }
    }

    public struct Vector4
    {
        public float X, Y, Z, W;

        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }
    }

    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static Matrix Identity
        {
            get { return FromArray(new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 }); }
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            float[] x = a.ToArray(), y = b.ToArray(), r = new float[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i * 4 + j] += x[i * 4 + k] * y[k * 4 + j];
            return FromArray(r);
        }

        public static Matrix RotationX(float angle)
        {
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
            return FromArray(new float[] { 1, 0, 0, 0, 0, c, s, 0, 0, -s, c, 0, 0, 0, 0, 1 });
        }

        public static Matrix RotationY(float angle)
        {
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
            return FromArray(new float[] { c, 0, -s, 0, 0, 1, 0, 0, s, 0, c, 0, 0, 0, 0, 1 });
        }

        public static Matrix LookAtLH(Vector3 eye, Vector3 at, Vector3 up)
        {
            Vector3 z = at - eye;
            z.Normalize();
            Vector3 x = Vector3.Cross(up, z);
            x.Normalize();
            Vector3 y = Vector3.Cross(z, x);
            return FromArray(new float[] {
                x.X, y.X, z.X, 0,
                x.Y, y.Y, z.Y, 0,
                x.Z, y.Z, z.Z, 0,
                -Vector3.Dot(x, eye), -Vector3.Dot(y, eye), -Vector3.Dot(z, eye), 1 });
        }

        public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float znear, float zfar)
        {
            float h = 1f / (float)Math.Tan(fieldOfViewY / 2);
            float q = zfar / (zfar - znear);
            return FromArray(new float[] { h / aspectRatio, 0, 0, 0, 0, h, 0, 0, 0, 0, q, 1, 0, 0, -q * znear, 0 });
        }

        internal float[] ToArray()
        {
            return new float[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
        }

        static Matrix FromArray(float[] a)
        {
            Matrix m;
            m.M11 = a[0]; m.M12 = a[1]; m.M13 = a[2]; m.M14 = a[3];
            m.M21 = a[4]; m.M22 = a[5]; m.M23 = a[6]; m.M24 = a[7];
            m.M31 = a[8]; m.M32 = a[9]; m.M33 = a[10]; m.M34 = a[11];
            m.M41 = a[12]; m.M42 = a[13]; m.M43 = a[14]; m.M44 = a[15];
            return m;
        }

        /// <summary>
        /// Gauss-Jordan elimination with partial pivoting on a row-major 4x4 array.
        /// </summary>
        internal static float[] Invert(float[] a)
        {
            // In this stub Invert is internal and works on a row-major float array. Managed
            // DirectX instead offers a public Matrix.Invert that takes and returns a Matrix.
            double[,] m = new double[4, 8];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                    m[i, j] = a[i * 4 + j];
                m[i, 4 + i] = 1;
            }
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int i = c + 1; i < 4; i++)
                    if (Math.Abs(m[i, c]) > Math.Abs(m[p, c])) p = i;
                for (int j = 0; j < 8; j++)
                {
                    double t = m[c, j]; m[c, j] = m[p, j]; m[p, j] = t;
                }
                double d = m[c, c];
                for (int j = 0; j < 8; j++)
                    m[c, j] /= d;
                for (int i = 0; i < 4; i++)
                {
                    if (i == c) continue;
                    double f = m[i, c];
                    for (int j = 0; j < 8; j++)
                        m[i, j] -= f * m[c, j];
                }
            }
            float[] r = new float[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    r[i * 4 + j] = (float)m[i, 4 + j];
            return r;
        }
    }

    /// <summary>
    /// Image data in memory, as SurfaceLoader.SaveToStream gives it.
    /// </summary>
    public class GraphicsStream : MemoryStream
    {
    }
}
