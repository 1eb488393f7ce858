/*
 * Two-float vector with sequential layout that converts to and from Unity's Vector2.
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
    public struct Vector2f32
    {
        public float x;
        public float y;

        public static Vector2f32 From(Vector2 vector)
        {
            return new Vector2f32 { x = vector.x, y = vector.y };
        }

        public Vector2 ToUnity()
        {
            // Builds a Vector3 with z left at 0, then relies on Unity's implicit
            // Vector3-to-Vector2 conversion, which keeps only x and y.
            return new Vector3 { x = x, y = y };
        }
    }
}
