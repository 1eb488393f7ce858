// Stand-in for the engine's Random: a seeded xorshift128 generator (deterministic from a fixed default seed).
using System;

namespace UnityEngine
{
    public static class Random
    {
        static uint _x, _y, _z, _w;

        static Random() { InitState(0); }

        public static void InitState(int seed)
        {
            _x = (uint)seed;
            _y = _x * 1812433253u + 1u;
            _z = _y * 1812433253u + 1u;
            _w = _z * 1812433253u + 1u;
        }

        static uint Next()
        {
            var t = _x ^ (_x << 11);
            _x = _y; _y = _z; _z = _w;
            _w = _w ^ (_w >> 19) ^ t ^ (t >> 8);
            return _w;
        }

        // Uniform in [0, 1], both ends included.
        static float Value => (Next() & 0x7FFFFFu) / 8388607f;

        // Inclusive of both ends.
        public static float Range(float min, float max) => min + (max - min) * Value;

        // Max excluded; min returned when the range is empty.
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            var span = (uint)Math.Abs((long)max - min);
            var offset = (int)(Next() % span);
            return max > min ? min + offset : min - offset;
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                // a uniform direction (uniform height on the sphere, uniform azimuth), then radius cbrt(u)
                var z = Range(-1f, 1f);
                var phi = 2.0 * Math.PI * Value;
                var rxy = (float)Math.Sqrt(1f - z * z);
                var r = (float)Math.Cbrt(Value);
                return new Vector3(rxy * (float)Math.Cos(phi), rxy * (float)Math.Sin(phi), z) * r;
            }
        }

        // Uniformly distributed rotation (Shoemake's method).
        public static Quaternion rotation
        {
            get
            {
                double u = Value, a = 2.0 * Math.PI * Value, b = 2.0 * Math.PI * Value;
                double s1 = Math.Sqrt(1.0 - u), s2 = Math.Sqrt(u);
                return Quaternion.Normalize(new Quaternion((float)(s1 * Math.Sin(a)), (float)(s1 * Math.Cos(a)),
                    (float)(s2 * Math.Sin(b)), (float)(s2 * Math.Cos(b))));
            }
        }
    }
}
