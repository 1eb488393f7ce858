/*
 * Wraps a uint frame number in a single-field sequential struct, and From stores it unchanged.
 */
using System;
using System.Runtime.InteropServices;

using Tobii.XR;

namespace Ocumen.Piglet
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct FrameNumber
    {
        public uint x0;
        public static FrameNumber From(uint frameNumber)
        {
            return new FrameNumber
            {
                x0 = frameNumber
            };
        }
    }
}
