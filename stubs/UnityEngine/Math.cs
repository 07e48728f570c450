// Stand-in for the Unity engine, which is not here: vectors, rotations and float maths.
using System;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 up => new Vector3(0, 1, 0);

        /// <summary>
        /// In this stub any index other than 0 or 1 gives z, and the indexer cannot be set. Unity
        /// throws IndexOutOfRangeException for an index outside 0 to 2 and allows assignment.
        /// </summary>
        public float this[int index] => index == 0 ? x : index == 1 ? y : z;

        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

        public static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(float d, Vector3 a) => new Vector3(d * a.x, d * a.y, d * a.z);
        public static Vector3 operator *(Vector3 a, float d) => d * a;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float half = angle * Mathf.PI / 360;
            Vector3 a = axis / axis.magnitude * MathF.Sin(half);
            return new Quaternion(a.x, a.y, a.z, MathF.Cos(half));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 u = new Vector3(q.x, q.y, q.z);
            Vector3 t = 2 * Vector3.Cross(u, v);
            return v + q.w * t + Vector3.Cross(u, t);
        }

        // Degrees from 0 to 360 about x, y and z, the rotation being z first, then x, then y.
        public Vector3 eulerAngles
        {
            get
            {
                float ex = MathF.Asin(Math.Clamp(2 * (w * x - y * z), -1, 1));
                float ey = MathF.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y));
                float ez = MathF.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z));
                return new Vector3(Degrees(ex), Degrees(ey), Degrees(ez));
            }
        }

        private static float Degrees(float radians) => (radians * 180 / Mathf.PI % 360 + 360) % 360;
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;

        public static float Sin(float f) => MathF.Sin(f);

        public static float Cos(float f) => MathF.Cos(f);
    }
}
