/*
 * Pairs a collider's geometry with two instance IDs, one for the collider and one for its entity,
 * in a sequential, serializable struct.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Assertions;

using Tobii.XR;
using Tobii.XR.Common;

namespace Ocumen.Piglet
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct ColliderGeometry
    {
        public InstanceID collider_id;
        public InstanceID object_id;
        public SimpleGeometry simple_geometry;

        /// <summary>
        /// Both int IDs go through InstanceID.From and are widened to 64 bits there. The geometry
        /// is stored exactly as passed in.
        /// </summary>
        public static ColliderGeometry From(SimpleGeometry geometry, int colliderId, int entityId)
        {
            return new ColliderGeometry
            {
                collider_id = InstanceID.From(colliderId),
                object_id = InstanceID.From(entityId),
                simple_geometry = geometry,
            };
        }
    }
}
