/*
 * Optional uint held as a value plus an is_some byte; FromNullable sets the byte to 1 only when
 * given a value, and ToNullable returns null unless it is 1.
 */
using System;

namespace Tobii.XR.Common
{
    [Serializable]
    public struct Optionu32
    {
        uint t;
        byte is_some;

        public static Optionu32 FromNullable(uint? nullable)
        {
            var opt = new Optionu32();
            if (nullable == null) return opt;
            opt.is_some = 1;
            opt.t = nullable.Value;
            return opt;
        }

        public uint? ToNullable()
        {
            if (is_some != 1)
            {
                return null;
            }
            return t;
        }
    }
}
