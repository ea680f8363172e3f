// Stand-in for XNA's math types (Microsoft.Xna.Framework): real math with XNA's conventions
// (row vectors, v * M, right-handed), written from the calls the game makes.
using System;

namespace Microsoft.Xna.Framework
{
    public static class MathHelper
    {
        public const float Pi = (float)Math.PI;
        public const float PiOver4 = (float)(Math.PI / 4.0);

        public static float ToRadians(float degrees) { return degrees * (float)(Math.PI / 180.0); }
        public static float ToDegrees(float radians) { return radians * (float)(180.0 / Math.PI); }
        public static float Max(float a, float b) { return a > b ? a : b; }
    }

    public struct Vector2
    {
        public float X, Y;

        public Vector2(float x, float y) { X = x; Y = y; }

        public static Vector2 Zero { get { return new Vector2(); } }

        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
        public static Vector2 operator /(Vector2 a, float d) { return new Vector2(a.X / d, a.Y / d); }
    }

    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static Vector3 Zero { get { return new Vector3(); } }
        public static Vector3 One { get { return new Vector3(1, 1, 1); } }
        public static Vector3 UnitX { get { return new Vector3(1, 0, 0); } }
        public static Vector3 UnitY { get { return new Vector3(0, 1, 0); } }
        public static Vector3 UnitZ { get { return new Vector3(0, 0, 1); } }

        public float Length() { return (float)Math.Sqrt(X * X + Y * Y + Z * Z); }

        public void Normalize() { this = Normalize(this); }

        public static Vector3 Normalize(Vector3 v)
        {
            float l = v.Length();
            // A zero vector comes back as zero here, while XNA divides by the zero length and
            // gives NaN components.
            return l > 0 ? v / l : v;
        }

        public static float Dot(Vector3 a, Vector3 b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }

        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        public static float Distance(Vector3 a, Vector3 b) { return (a - b).Length(); }
        public static Vector3 Negate(Vector3 v) { return -v; }

        public static Vector3 Transform(Vector3 v, Matrix m)
        {
            return new Vector3(v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41,
                               v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42,
                               v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3 operator -(Vector3 v) { return new Vector3(-v.X, -v.Y, -v.Z); }
        public static Vector3 operator *(Vector3 v, float f) { return new Vector3(v.X * f, v.Y * f, v.Z * f); }
        public static Vector3 operator *(float f, Vector3 v) { return v * f; }
        public static Vector3 operator /(Vector3 v, float d) { return new Vector3(v.X / d, v.Y / d, v.Z / d); }
        public static bool operator ==(Vector3 a, Vector3 b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is Vector3 && this == (Vector3)obj; }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() * 17 ^ Z.GetHashCode() * 31; }
    }

    public struct Vector4
    {
        public float X, Y, Z, W;

        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
        public Vector4(Vector3 v, float w) : this(v.X, v.Y, v.Z, w) { }

        public static Vector4 operator /(Vector4 v, float d) { return new Vector4(v.X / d, v.Y / d, v.Z / d, v.W / d); }
    }

    public struct Quaternion
    {
        public float X, Y, Z, W;
    }

    public struct Rectangle
    {
        public int X, Y, Width, Height;
    }

    public struct BoundingSphere
    {
        public Vector3 Center;
        public float Radius;

        public BoundingSphere(Vector3 center, float radius) { Center = center; Radius = radius; }

        public bool Intersects(BoundingSphere other)
        {
            return Vector3.Distance(Center, other.Center) <= Radius + other.Radius;
        }

        public static BoundingSphere CreateMerged(BoundingSphere a, BoundingSphere b)
        {
            Vector3 ab = b.Center - a.Center;
            float d = ab.Length();
            if (d + b.Radius <= a.Radius) return a;
            if (d + a.Radius <= b.Radius) return b;
            float radius = (d + a.Radius + b.Radius) / 2;
            return new BoundingSphere(a.Center + ab * ((radius - a.Radius) / d), radius);
        }
    }

    public struct Matrix
    {
        public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

        public Matrix(float m11, float m12, float m13, float m14, float m21, float m22, float m23, float m24,
                      float m31, float m32, float m33, float m34, float m41, float m42, float m43, float m44)
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14; M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34; M41 = m41; M42 = m42; M43 = m43; M44 = m44;
        }

        public static Matrix Identity { get { return new Matrix(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1); } }

        public Vector3 Up
        {
            get { return new Vector3(M21, M22, M23); }
            set { M21 = value.X; M22 = value.Y; M23 = value.Z; }
        }

        public Vector3 Translation
        {
            get { return new Vector3(M41, M42, M43); }
            set { M41 = value.X; M42 = value.Y; M43 = value.Z; }
        }

        public static Matrix CreateTranslation(Vector3 p)
        {
            Matrix m = Identity;
            m.Translation = p;
            return m;
        }

        public static Matrix CreateTranslation(float x, float y, float z) { return CreateTranslation(new Vector3(x, y, z)); }

        public static Matrix CreateScale(Vector3 s) { return new Matrix(s.X, 0, 0, 0, 0, s.Y, 0, 0, 0, 0, s.Z, 0, 0, 0, 0, 1); }
        public static Matrix CreateScale(float s) { return CreateScale(new Vector3(s, s, s)); }

        public static Matrix CreateRotationX(float a)
        {
            float c = (float)Math.Cos(a), s = (float)Math.Sin(a);
            return new Matrix(1, 0, 0, 0, 0, c, s, 0, 0, -s, c, 0, 0, 0, 0, 1);
        }

        public static Matrix CreateRotationY(float a)
        {
            float c = (float)Math.Cos(a), s = (float)Math.Sin(a);
            return new Matrix(c, 0, -s, 0, 0, 1, 0, 0, s, 0, c, 0, 0, 0, 0, 1);
        }

        public static Matrix CreateRotationZ(float a)
        {
            float c = (float)Math.Cos(a), s = (float)Math.Sin(a);
            return new Matrix(c, s, 0, 0, -s, c, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);
        }

        public static Matrix CreateLookAt(Vector3 position, Vector3 target, Vector3 up)
        {
            Vector3 z = Vector3.Normalize(position - target);
            Vector3 x = Vector3.Normalize(Vector3.Cross(up, z));
            Vector3 y = Vector3.Cross(z, x);
            return new Matrix(x.X, y.X, z.X, 0, x.Y, y.Y, z.Y, 0, x.Z, y.Z, z.Z, 0,
                              -Vector3.Dot(x, position), -Vector3.Dot(y, position), -Vector3.Dot(z, position), 1);
        }

        public static Matrix CreatePerspectiveFieldOfView(float fov, float aspect, float near, float far)
        {
            // There are no argument checks here, so this computes regardless. XNA throws for a
            // field of view outside 0 to π, a near or far distance of 0 or less, or a near
            // distance not below the far one.
            float yScale = 1.0f / (float)Math.Tan(fov / 2);
            float xScale = yScale / aspect;
            float range = far / (near - far);
            return new Matrix(xScale, 0, 0, 0, 0, yScale, 0, 0, 0, 0, range, -1, 0, 0, near * range, 0);
        }

        public static Matrix Transpose(Matrix m)
        {
            return new Matrix(m.M11, m.M21, m.M31, m.M41, m.M12, m.M22, m.M32, m.M42,
                              m.M13, m.M23, m.M33, m.M43, m.M14, m.M24, m.M34, m.M44);
        }

        float[] ToArray()
        {
            return new float[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
        }

        static Matrix FromArray(float[] a)
        {
            return new Matrix(a[0], a[1], a[2], a[3], a[4], a[5], a[6], a[7], a[8], a[9], a[10], a[11], a[12], a[13], a[14], a[15]);
        }

        /// <summary>Gauss-Jordan elimination with partial pivoting.</summary>
        public static Matrix Invert(Matrix matrix)
        {
            float[] a = matrix.ToArray(), inv = Identity.ToArray();
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < 4; r++)
                    if (Math.Abs(a[r * 4 + col]) > Math.Abs(a[pivot * 4 + col])) pivot = r;
                for (int c = 0; c < 4; c++)
                {
                    float t = a[col * 4 + c]; a[col * 4 + c] = a[pivot * 4 + c]; a[pivot * 4 + c] = t;
                    t = inv[col * 4 + c]; inv[col * 4 + c] = inv[pivot * 4 + c]; inv[pivot * 4 + c] = t;
                }
                float d = a[col * 4 + col];
                for (int c = 0; c < 4; c++) { a[col * 4 + c] /= d; inv[col * 4 + c] /= d; }
                for (int r = 0; r < 4; r++)
                {
                    if (r == col) continue;
                    float f = a[r * 4 + col];
                    for (int c = 0; c < 4; c++) { a[r * 4 + c] -= f * a[col * 4 + c]; inv[r * 4 + c] -= f * inv[col * 4 + c]; }
                }
            }
            return FromArray(inv);
        }

        public static Matrix operator *(Matrix x, Matrix y)
        {
            float[] a = x.ToArray(), b = y.ToArray(), r = new float[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i * 4 + j] += a[i * 4 + k] * b[k * 4 + j];
            return FromArray(r);
        }
    }

    public enum PlayerIndex { One, Two, Three, Four }
}
