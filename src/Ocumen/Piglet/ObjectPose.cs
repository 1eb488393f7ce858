/*
 * Captures an object's pose as its instance ID and the local-to-world matrix of its Unity
 * Transform.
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
    public struct ObjectPose
    {
        public InstanceID object_id;
        public EntityFrameTransform frame_transform;
        /// <summary>
        /// The transform must be non-null, because its localToWorldMatrix is read directly. That
        /// matrix is sampled at the moment From runs.
        /// </summary>
        public static ObjectPose From(Transform transform, int instanceId)
        {
            return new ObjectPose
            {
                object_id = InstanceID.From(instanceId),
                frame_transform = new EntityFrameTransform
                {
                    local_to_world_matrix = Matrix4f32.From(transform.localToWorldMatrix)
                }
            };
        }
    }
}
