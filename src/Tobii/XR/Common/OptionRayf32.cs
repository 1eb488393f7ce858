/*
 * Optional Rayf32 stored as a value plus an is_some byte; FromNullable sets the byte to 1 only
 * when there is a value, and ToNullable returns null otherwise.
 */
using System;

namespace Tobii.XR.Common
{
    [Serializable]
    public struct OptionRayf32
    {
        Rayf32 t;
        byte is_some;

        public static OptionRayf32 FromNullable(Rayf32? nullable)
        {
            var opt = new OptionRayf32();
            if (nullable == null) return opt;
            opt.is_some = 1;
            opt.t = nullable.Value;
            return opt;
        }

        public Rayf32? ToNullable()
        {
            if (is_some != 1)
            {
                return null;
            }
            return t;
        }
    }
}
