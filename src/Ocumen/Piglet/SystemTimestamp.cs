/*
 * Wraps a long timestamp in a sequential single-field struct. From stores the value as is, and
 * Value reads or replaces that same field.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Assertions;

using Tobii.XR;

namespace Ocumen.Piglet
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct SystemTimestamp
    {
        public long x0;
        public static SystemTimestamp From(long timestamp)
        {
            return new SystemTimestamp
            {
                x0 = timestamp
            };
        }
        public long Value { get => x0; set => x0 = value; }
    }
}
