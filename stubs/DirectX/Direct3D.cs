// Stand-in for Managed DirectX 9 (Microsoft.DirectX.Direct3D): a device that keeps a back buffer
// bitmap, clears it, draws text into it and presents it on its control, but draws no geometry.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
    public enum DeviceType { Hardware }
    public enum CreateFlags { HardwareVertexProcessing, SoftwareVertexProcessing }
    public enum SwapEffect { Discard, Copy }
    public enum DepthFormat { D16 }
    public enum MultiSampleType { None, NonMaskable }
    public enum FontWeight { Regular }
    public enum CharacterSet { Default }
    public enum Precision { ScreenOutline }
    public enum FontQuality { ClearTypeNatural }
    public enum PitchAndFamily { DefaultPitch }
    public enum ShaderFlags { None }
    [Flags]
    public enum ClearFlags { Target = 1, ZBuffer = 2 }
    public enum BackBufferType { Mono }
    public enum ImageFileFormat { Bmp, Jpg, Tga, Png, Dds }
    public enum MeshFlags { }

    public class PresentParameters
    {
        public bool Windowed { get; set; }
        public SwapEffect SwapEffect { get; set; }
        public bool EnableAutoDepthStencil { get; set; }
        public DepthFormat AutoDepthStencilFormat { get; set; }
        public MultiSampleType MultiSample { get; set; }
        public int MultiSampleQuality { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    public struct Viewport
    {
        public int X, Y, Width, Height;
        public float MinZ, MaxZ;
    }

    public class Light
    {
        public Vector3 Direction;
    }

    public class LightsCollection
    {
        readonly Light[] lights = { new Light(), new Light(), new Light(), new Light(), new Light(), new Light(), new Light(), new Light() };

        public Light this[int index]
        {
            get { return lights[index]; }
        }
    }

    public class Device : IDisposable
    {
        readonly Control control;
        PresentParameters[] presentParameters;
        internal Bitmap BackBuffer;

        public event EventHandler DeviceLost;
        public event EventHandler DeviceReset;
        public LightsCollection Lights = new LightsCollection();

        public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags, params PresentParameters[] presentationParameters)
        {
            // Multisampling or full-screen parameters throw here, while Managed DirectX accepts
            // both.
            Check(presentationParameters);
            presentParameters = presentationParameters;
            control = renderWindow;
            CreateBackBuffer();
            control.Resize += ControlResize;
        }

        /// <summary>
        /// Resets with the last present parameters when the control's client area is resized to
        /// a size that is not empty and differs from the back buffer's.
        /// </summary>
        void ControlResize(object sender, EventArgs e)
        {
            Size size = control.ClientSize;
            if (size.Width > 0 && size.Height > 0 && size != BackBuffer.Size)
                Reset(presentParameters);
        }

        static void Check(PresentParameters[] presentationParameters)
        {
            foreach (PresentParameters p in presentationParameters)
            {
                if (p.MultiSample != MultiSampleType.None) throw new InvalidOperationException("multisampling is not supported");
                if (!p.Windowed) throw new InvalidOperationException("only windowed mode is supported");
            }
        }

        void CreateBackBuffer()
        {
            BackBuffer = new Bitmap(Math.Max(1, control.ClientSize.Width), Math.Max(1, control.ClientSize.Height));
        }

        public Viewport Viewport
        {
            get { return new Viewport { Width = BackBuffer.Width, Height = BackBuffer.Height, MaxZ = 1 }; }
        }

        public void Clear(ClearFlags flags, Color color, float zdepth, int stencil)
        {
            // Flags, depth and stencil are ignored, and the colour is always written to the back
            // buffer. Direct3D clears only the buffers that the flags name.
            using (Graphics g = Graphics.FromImage(BackBuffer))
                g.Clear(color);
        }

        public void BeginScene() { }

        public void EndScene() { }

        public void Present()
        {
            using (Graphics g = control.CreateGraphics())
                g.DrawImage(BackBuffer, control.ClientRectangle);
        }

        public Surface GetBackBuffer(int swapChain, int backBuffer, BackBufferType type)
        {
            return new Surface((Bitmap)BackBuffer.Clone());
        }

        public void Reset(params PresentParameters[] presentationParameters)
        {
            Check(presentationParameters);
            presentParameters = presentationParameters;
            if (DeviceLost != null) DeviceLost(this, EventArgs.Empty);
            BackBuffer.Dispose();
            CreateBackBuffer();
            if (DeviceReset != null) DeviceReset(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            control.Resize -= ControlResize;
            BackBuffer.Dispose();
        }
    }

    public class Sprite
    {
    }

    public struct FontDescription
    {
        public int Height;
    }

    /// <summary>
    /// Draws text onto the device's back buffer with System.Drawing.
    /// </summary>
    public class Font : IDisposable
    {
        readonly Device device;
        readonly System.Drawing.Font gdiFont;
        public FontDescription Description;

        public Font(Device device, int height, int width, FontWeight weight, int miplevels, bool italic, CharacterSet charset, Precision outputPrecision, FontQuality quality, PitchAndFamily pitchFamily, string faceName)
        {
            this.device = device;
            Description.Height = height;
            gdiFont = new System.Drawing.Font(faceName, height, italic ? FontStyle.Italic : FontStyle.Regular, GraphicsUnit.Pixel);
        }

        public void DrawText(Sprite sprite, string text, Point pos, Color color)
        {
            using (Graphics g = Graphics.FromImage(device.BackBuffer))
            using (Brush b = new SolidBrush(color))
                g.DrawString(text, gdiFont, b, pos);
        }

        public void OnLostDevice() { }

        public void OnResetDevice() { }

        public void Dispose()
        {
            gdiFont.Dispose();
        }
    }

    public class Mesh : IDisposable
    {
        public static Mesh FromStream(Stream stream, MeshFlags options, Device device)
        {
            // Only the four-byte header is checked, and the mesh returned holds no geometry.
            // Managed DirectX loads the mesh from the file.
            CheckMagic(stream, "xof ", "not an .x file");
            return new Mesh();
        }

        public static Mesh Cylinder(Device device, float radius1, float radius2, float length, int slices, int stacks)
        {
            // This returns an empty mesh, where Managed DirectX builds the cylinder's geometry.
            return new Mesh();
        }

        internal static void CheckMagic(Stream stream, string magic, string message)
        {
            byte[] head = new byte[4];
            if (stream.Read(head, 0, 4) != 4 || System.Text.Encoding.ASCII.GetString(head) != magic)
                throw new InvalidDataException(message);
        }

        /// <summary>
        /// Draws nothing, unlike Managed DirectX, which renders the subset.
        /// </summary>
        public void DrawSubset(int attributeId) { }

        public void Dispose() { }
    }

    public class CubeTexture : IDisposable
    {
        public void Dispose() { }
    }

    public static class TextureLoader
    {
        public static CubeTexture FromCubeStream(Device device, Stream stream)
        {
            // Only the header is checked and no texture data is read, unlike Managed DirectX.
            Mesh.CheckMagic(stream, "DDS ", "not a DDS file");
            return new CubeTexture();
        }
    }

    public class Surface : IDisposable
    {
        internal readonly Bitmap Bitmap;

        internal Surface(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public void Dispose()
        {
            Bitmap.Dispose();
        }
    }

    public static class SurfaceLoader
    {
        public static void Save(string destFile, ImageFileFormat destFormat, Surface srcSurface)
        {
            using (FileStream s = File.Create(destFile))
                Write(s, destFormat, srcSurface.Bitmap);
        }

        public static GraphicsStream SaveToStream(ImageFileFormat destFormat, Surface srcSurface)
        {
            GraphicsStream s = new GraphicsStream();
            Write(s, destFormat, srcSurface.Bitmap);
            s.Position = 0;
            return s;
        }

        static void Write(Stream s, ImageFileFormat format, Bitmap bitmap)
        {
            switch (format)
            {
                case ImageFileFormat.Bmp: bitmap.Save(s, ImageFormat.Bmp); return;
                case ImageFileFormat.Jpg: bitmap.Save(s, ImageFormat.Jpeg); return;
                case ImageFileFormat.Png: bitmap.Save(s, ImageFormat.Png); return;
            }
            int w = bitmap.Width, h = bitmap.Height;
            BinaryWriter bw = new BinaryWriter(s);
            if (format == ImageFileFormat.Tga)
            {
                // Uncompressed true colour, 32 bits, 8 alpha bits, origin at the top left.
                bw.Write(new byte[] { 0, 0, 2, 0, 0, 0, 0, 0, 0, 0, 0, 0 });
                bw.Write((short)w);
                bw.Write((short)h);
                bw.Write(new byte[] { 32, 0x28 });
            }
            else
            {
                // DDS header: caps, height, width, pitch; pixel format A8R8G8B8.
                bw.Write(System.Text.Encoding.ASCII.GetBytes("DDS "));
                int[] header = new int[31];
                header[0] = 124;
                header[1] = 0x1 | 0x2 | 0x4 | 0x8 | 0x1000;
                header[2] = h;
                header[3] = w;
                header[4] = w * 4;
                header[18] = 32;
                header[19] = 0x1 | 0x40;
                header[21] = 32;
                header[22] = 0x00ff0000;
                header[23] = 0x0000ff00;
                header[24] = 0x000000ff;
                header[25] = unchecked((int)0xff000000);
                header[26] = 0x1000;
                foreach (int v in header) bw.Write(v);
            }
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            byte[] row = new byte[w * 4];
            for (int y = 0; y < h; y++)
            {
                System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                bw.Write(row);
            }
            bitmap.UnlockBits(data);
            bw.Flush();
        }
    }

    public struct ColorValue
    {
        public float Red, Green, Blue, Alpha;

        public static ColorValue FromColor(Color color)
        {
            return new ColorValue { Red = color.R / 255f, Green = color.G / 255f, Blue = color.B / 255f, Alpha = color.A / 255f };
        }
    }

    public static class Geometry
    {
        /// <summary>
        /// True when the ray from rayStart along rayDirection meets the sphere ahead of its start.
        /// </summary>
        public static bool SphereBoundProbe(Vector3 center, float radius, Vector3 rayStart, Vector3 rayDirection)
        {
            Vector3 oc = rayStart - center;
            float a = Vector3.Dot(rayDirection, rayDirection);
            float b = 2 * Vector3.Dot(oc, rayDirection);
            float c = Vector3.Dot(oc, oc) - radius * radius;
            float disc = b * b - 4 * a * c;
            return disc >= 0 && -b + (float)Math.Sqrt(disc) >= 0;
        }
    }
}
