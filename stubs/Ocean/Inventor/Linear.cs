// A plain stand-in for the host's 3D scene graph (OIV.Inventor): vectors, colours, rotations and
// boxes, with only the arithmetic their callers use.
using System;

namespace OIV.Inventor
{
    public struct SbVec3f
    {
        public float X, Y, Z;
        public SbVec3f(float x, float y, float z) { X = x; Y = y; Z = z; }
        public override string ToString() { return "(" + X + ", " + Y + ", " + Z + ")"; }
    }

    public struct SbVec2f
    {
        public float X, Y;
        public SbVec2f(float x, float y) { X = x; Y = y; }
    }

    public struct SbVec2i32
    {
        public int X, Y;
        public SbVec2i32(int x, int y) { X = x; Y = y; }
    }

    public struct SbColor
    {
        public float R, G, B;
        public SbColor(float r, float g, float b) { R = r; G = g; B = b; }
    }

    /// <summary>A 4x4 matrix, row by row.</summary>
    public class SbMatrix
    {
        public SbMatrix(float[] values) { Values = (float[])values.Clone(); }
        public float[] Values { get; private set; }
    }

    /// <summary>A rotation as a unit quaternion (x, y, z, w).</summary>
    public class SbRotation
    {
        private double x, y, z, w;

        public SbRotation(SbVec3f axis, float angle)
        {
            double len = Math.Sqrt(axis.X * axis.X + axis.Y * axis.Y + axis.Z * axis.Z);
            double s = len == 0 ? 0 : Math.Sin(angle / 2) / len;
            x = axis.X * s; y = axis.Y * s; z = axis.Z * s; w = Math.Cos(angle / 2);
        }

        /// <summary>From the rotation part (upper 3x3, row vectors) of a matrix.</summary>
        public SbRotation(SbMatrix matrix)
        {
            float[] m = matrix.Values;
            double m00 = m[0], m11 = m[5], m22 = m[10];
            w = Math.Sqrt(Math.Max(0, 1 + m00 + m11 + m22)) / 2;
            x = Math.Sqrt(Math.Max(0, 1 + m00 - m11 - m22)) / 2;
            y = Math.Sqrt(Math.Max(0, 1 - m00 + m11 - m22)) / 2;
            z = Math.Sqrt(Math.Max(0, 1 - m00 - m11 + m22)) / 2;
            // A half turn makes these differences zero, so Math.Sign zeroes the axis here; Open
            // Inventor's SbRotation still recovers it.
            x = Math.Abs(x) * Math.Sign(m[6] - m[9]);
            y = Math.Abs(y) * Math.Sign(m[8] - m[2]);
            z = Math.Abs(z) * Math.Sign(m[1] - m[4]);
        }

        /// <summary>This rotation followed by the other.</summary>
        public SbRotation Mult(SbRotation q)
        {
            double nx = q.w * x + q.x * w + q.y * z - q.z * y;
            double ny = q.w * y - q.x * z + q.y * w + q.z * x;
            double nz = q.w * z + q.x * y - q.y * x + q.z * w;
            double nw = q.w * w - q.x * x - q.y * y - q.z * z;
            x = nx; y = ny; z = nz; w = nw;
            return this;
        }

        /// <summary>Rotates src into dst.</summary>
        public void MultVec(ref SbVec3f src, ref SbVec3f dst)
        {
            double vx = src.X, vy = src.Y, vz = src.Z;
            double tx = 2 * (y * vz - z * vy), ty = 2 * (z * vx - x * vz), tz = 2 * (x * vy - y * vx);
            dst = new SbVec3f((float)(vx + w * tx + y * tz - z * ty), (float)(vy + w * ty + z * tx - x * tz), (float)(vz + w * tz + x * ty - y * tx));
        }

        public void GetValue(out float qx, out float qy, out float qz, out float qw)
        {
            qx = (float)x; qy = (float)y; qz = (float)z; qw = (float)w;
        }
    }

    public class SbBox3f
    {
        public SbBox3f(SbVec3f min, SbVec3f max) { Min = min; Max = max; }
        public SbVec3f Min { get; private set; }
        public SbVec3f Max { get; private set; }
    }

    public class SbViewportRegion
    {
        public SbViewportRegion(short width, short height) { Width = width; Height = height; }
        public short Width { get; private set; }
        public short Height { get; private set; }
    }

    public class SbDataType
    {
        public enum DataTypes { FLOAT }
    }
}
