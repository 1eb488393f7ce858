/*
 * Byte-backed boolean: the constructor stores 1 or 0, and Is is true only when the byte equals 1.
 */
using System;

namespace Tobii.XR.Common
{
    [Serializable]
    public struct Bool
    {
        byte value;
        public static readonly Bool True = new Bool
        {
            value = 1
        };

        public static readonly Bool False = new Bool
        {
            value = 0
        };

        public Bool(bool b)
        {
            value = b ? (byte)1 : (byte)0;
        }

        public bool Is => value == 1;
    }
}
