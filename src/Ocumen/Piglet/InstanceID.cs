/*
 * Holds an int instance ID as a 64-bit unsigned value and orders and prints it by that value.
 */
using System;
using System.Runtime.InteropServices;

namespace Ocumen.Piglet
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct InstanceID : IComparable<InstanceID>
    {
        ulong x0;
        public static InstanceID From(int id)
        {
            // In an unchecked context a negative id sign-extends: -1 becomes 18446744073709551615,
            // so it sorts after every non-negative id.
            return new InstanceID { x0 = (ulong)id };
        }

        public int CompareTo(InstanceID other)
        {
            return x0.CompareTo(other.x0);
        }

        public override string ToString()
        {
            return x0.ToString();
        }
    }
}
