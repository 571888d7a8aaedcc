// Stand-in for Unity's Mathf, written for this project: float maths helpers with Unity's semantics.
using System;

namespace UnityEngine
{
    /// <summary>Float maths: rounding, clamping, interpolation and angle conversion.</summary>
    public static class Mathf
    {
        /// <summary>Multiply degrees by this to get radians.</summary>
        public const float Deg2Rad = (float)Math.PI / 180f;

        /// <summary>Multiply radians by this to get degrees.</summary>
        public const float Rad2Deg = 180f / (float)Math.PI;

        public static float Abs(float f) { return Math.Abs(f); }

        public static int Abs(int value) { return Math.Abs(value); }

        public static float Max(float a, float b) { return a > b ? a : b; }

        public static int Max(int a, int b) { return a > b ? a : b; }

        public static float Min(float a, float b) { return a < b ? a : b; }

        public static int Min(int a, int b) { return a < b ? a : b; }

        public static float Sqrt(float f) { return (float)Math.Sqrt(f); }

        public static float Tan(float f) { return (float)Math.Tan(f); }

        public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }

        public static float Floor(float f) { return (float)Math.Floor(f); }

        public static float Ceil(float f) { return (float)Math.Ceiling(f); }

        public static int FloorToInt(float f) { return (int)Math.Floor(f); }

        public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }

        public static float Clamp(float value, float min, float max)
        {
            if (value < min)
                return min;
            if (value > max)
                return max;
            return value;
        }

        public static float Clamp01(float value)
        {
            return Clamp(value, 0f, 1f);
        }

        /// <summary>From a to b by t, with t clamped to 0..1.</summary>
        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Clamp01(t);
        }

        /// <summary>True when a and b differ by no more than float rounding would.</summary>
        public static bool Approximately(float a, float b)
        {
            return Math.Abs(b - a) < Math.Max(0.000001f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f);
        }
    }
}
