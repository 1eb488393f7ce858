/*
 * Optional float stored as a value and an is_some byte; FromNullable sets the byte to 1 only for a
 * value, and ToNullable returns null unless it is 1.
 */
using System;

namespace Tobii.XR.Common
{
    [Serializable]
    public struct Optionf32
    {
        float t;
        byte is_some;

        public static Optionf32 FromNullable(float? nullable)
        {
            var opt = new Optionf32();
            if (nullable == null) return opt;
            opt.is_some = 1;
            opt.t = nullable.Value;
            return opt;
        }

        public float? ToNullable()
        {
            if (is_some != 1)
            {
                return null;
            }
            return t;
        }
    }
}
