/*
 * Small PointF helpers: one scales both coordinates by a factor, the other copies a DirectX
 * Vector2 into a PointF.
 */
using System.Drawing;
using Microsoft.DirectX;

namespace Program
{
    class MathExt
    {
        public static PointF Mul(PointF p, float f)
        {
            return new PointF(p.X * f, p.Y * f);
        }
        public static PointF VecToPoint(Vector2 vec)
        {
            return new PointF(vec.X, vec.Y);
        }
    }
}
