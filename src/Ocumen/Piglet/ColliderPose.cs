/*
 * Records a collider's pose as its instance ID plus a local-to-world matrix converted from a Unity
 * Matrix4x4.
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
    public struct ColliderPose
    {
        public InstanceID collider_id;
        public EntityFrameTransform frame_transform;

        /// <summary>
        /// This takes a ready-made matrix, unlike ObjectPose.From, which reads one from a
        /// Transform. The caller therefore decides which matrix describes the collider.
        /// </summary>
        public static ColliderPose From(Matrix4x4 matrix, int colliderId)
        {
            return new ColliderPose
            {
                collider_id = InstanceID.From(colliderId),
                frame_transform = new EntityFrameTransform
                {
                    local_to_world_matrix = Matrix4f32.From(matrix)
                }
            };
        }
    }
}
