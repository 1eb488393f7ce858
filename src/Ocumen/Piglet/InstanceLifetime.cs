/*
 * Pairs an instance ID with an enabled flag, converting the int ID through InstanceID.From. The
 * layout is sequential, so field order is part of the struct's layout.
 */
using System;
using System.Runtime.InteropServices;
using Tobii.XR;
using Tobii.XR.Common;

namespace Ocumen.Piglet
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct InstanceLifetime
    {
        public InstanceID instance_id;
        public bool enabled;
        public static InstanceLifetime From(int instanceID, bool enabled)
        {
            return new InstanceLifetime
            {
                instance_id = InstanceID.From(instanceID),
                enabled = enabled,
            };
        }
    }
}
