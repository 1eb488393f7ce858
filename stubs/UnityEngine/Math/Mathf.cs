// Stand-in for the engine's Mathf: float maths with Unity's formulas (SmoothStep, PingPong, clamped Lerp).
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float Deg2Rad = (float)(Math.PI / 180.0);
        public const float Rad2Deg = (float)(180.0 / Math.PI);
        /// <summary>
        /// Always the smallest denormal here; Unity gives the smallest normal float instead where
        /// the platform flushes denormals to zero.
        /// </summary>
        public static readonly float Epsilon = float.Epsilon;

        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Tan(float f) => (float)Math.Tan(f);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Abs(float f) => Math.Abs(f);
        public static int Max(int a, int b) => Math.Max(a, b);

        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);

        public static float SmoothStep(float from, float to, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            t = -2f * t * t * t + 3f * t * t;
            return to * t + from * (1f - t);
        }

        // Goes 0 -> length -> 0 as t runs over each 2 * length.
        public static float PingPong(float t, float length)
        {
            var period = length * 2f;
            t = Math.Clamp(t - (float)Math.Floor(t / period) * period, 0f, period);
            return length - Math.Abs(t - length);
        }
    }
}
