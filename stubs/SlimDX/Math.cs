// Stand-in for SlimDX's Direct3D 9 wrapper so the chart runs and is tested without Windows:
// vectors, plane, colour, matrix and the data stream a locked vertex buffer hands out.
using System;
using System.Runtime.InteropServices;

namespace SlimDX
{
    /// <summary>
    /// Unlike SlimDX's Vector2, this one has no constructor or operators; only its two fields can
    /// be set.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Vector2
    {
        public float X;
        public float Y;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        internal static Vector3 Subtract(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        internal static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        internal static float Dot(Vector3 a, Vector3 b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        internal static Vector3 Normalize(Vector3 v)
        {
            float length = (float)Math.Sqrt(Dot(v, v));
            return length == 0 ? v : new Vector3(v.X / length, v.Y / length, v.Z / length);
        }
    }

    // The plane A*x + B*y + C*z + D = 0 through three points, (A, B, C) the unit normal
    // cross(p2 - p1, p3 - p1).
    public struct Plane
    {
        public float A;
        public float B;
        public float C;
        public float D;

        public Plane(Vector3 point1, Vector3 point2, Vector3 point3)
        {
            Vector3 normal = Vector3.Normalize(Vector3.Cross(Vector3.Subtract(point2, point1), Vector3.Subtract(point3, point1)));
            A = normal.X;
            B = normal.Y;
            C = normal.Z;
            D = -Vector3.Dot(normal, point1);
        }
    }

    public struct Color4
    {
        public float Alpha;
        public float Red;
        public float Green;
        public float Blue;

        public static implicit operator Color4(System.Drawing.Color color)
        {
            Color4 result;
            result.Alpha = color.A / 255f;
            result.Red = color.R / 255f;
            result.Green = color.G / 255f;
            result.Blue = color.B / 255f;
            return result;
        }

        public int ToArgb()
        {
            return (ToByte(Alpha) << 24) | (ToByte(Red) << 16) | (ToByte(Green) << 8) | ToByte(Blue);
        }

        private static int ToByte(float value)
        {
            return (int)Math.Round(Math.Max(0f, Math.Min(1f, value)) * 255f);
        }
    }

    // Row-vector convention as in Direct3D: v' = v * M, translation in M41..M43.
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static Matrix Identity
        {
            get
            {
                Matrix result = new Matrix();
                result.M11 = result.M22 = result.M33 = result.M44 = 1f;
                return result;
            }
        }

        public static Matrix operator *(Matrix left, Matrix right)
        {
            float[] a = ToArray(left);
            float[] b = ToArray(right);
            float[] c = new float[16];
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 4; column++)
                {
                    float sum = 0;
                    for (int k = 0; k < 4; k++)
                    {
                        sum += a[row * 4 + k] * b[k * 4 + column];
                    }
                    c[row * 4 + column] = sum;
                }
            }
            return FromArray(c);
        }

        public static Matrix Translation(float x, float y, float z)
        {
            Matrix result = Identity;
            result.M41 = x;
            result.M42 = y;
            result.M43 = z;
            return result;
        }

        public static Matrix RotationZ(float angle)
        {
            float cos = (float)Math.Cos(angle);
            float sin = (float)Math.Sin(angle);
            Matrix result = Identity;
            result.M11 = cos;
            result.M12 = sin;
            result.M21 = -sin;
            result.M22 = cos;
            return result;
        }

        public static Matrix LookAtLH(Vector3 eye, Vector3 target, Vector3 up)
        {
            Vector3 zAxis = Vector3.Normalize(Vector3.Subtract(target, eye));
            Vector3 xAxis = Vector3.Normalize(Vector3.Cross(up, zAxis));
            Vector3 yAxis = Vector3.Cross(zAxis, xAxis);
            Matrix result = Identity;
            result.M11 = xAxis.X; result.M12 = yAxis.X; result.M13 = zAxis.X;
            result.M21 = xAxis.Y; result.M22 = yAxis.Y; result.M23 = zAxis.Y;
            result.M31 = xAxis.Z; result.M32 = yAxis.Z; result.M33 = zAxis.Z;
            result.M41 = -Vector3.Dot(xAxis, eye);
            result.M42 = -Vector3.Dot(yAxis, eye);
            result.M43 = -Vector3.Dot(zAxis, eye);
            return result;
        }

        public static Matrix OrthoLH(float width, float height, float znear, float zfar)
        {
            Matrix result = Identity;
            result.M11 = 2f / width;
            result.M22 = 2f / height;
            result.M33 = 1f / (zfar - znear);
            result.M43 = znear / (znear - zfar);
            return result;
        }

        public static Matrix PerspectiveFovLH(float fovY, float aspect, float znear, float zfar)
        {
            float yScale = (float)(1.0 / Math.Tan(fovY / 2.0));
            Matrix result = new Matrix();
            result.M11 = yScale / aspect;
            result.M22 = yScale;
            result.M33 = zfar / (zfar - znear);
            result.M34 = 1f;
            result.M43 = -znear * zfar / (zfar - znear);
            return result;
        }

        private static float[] ToArray(Matrix m)
        {
            return new float[]
            {
                m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24,
                m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44
            };
        }

        private static Matrix FromArray(float[] v)
        {
            Matrix m;
            m.M11 = v[0]; m.M12 = v[1]; m.M13 = v[2]; m.M14 = v[3];
            m.M21 = v[4]; m.M22 = v[5]; m.M23 = v[6]; m.M24 = v[7];
            m.M31 = v[8]; m.M32 = v[9]; m.M33 = v[10]; m.M34 = v[11];
            m.M41 = v[12]; m.M42 = v[13]; m.M43 = v[14]; m.M44 = v[15];
            return m;
        }
    }
}
