/*
 * Plain float structs that copy Unity gaze, matrix, point and vector values into fixed layouts.
 * From converts a Unity value in, and ToUnity converts points and vectors back.
 */
namespace Tobii.XR.Common
{
    using System;

    [Serializable]
    public struct GazeRayf32
    {
        public OptionRayf32 ray;

        public static GazeRayf32 From(TobiiXR_GazeRay ray)
        {
            GazeRayf32 result = new GazeRayf32();
            // An invalid gaze ray leaves result.ray at its default value; only a valid ray is
            // wrapped through OptionRayf32.FromNullable.
            if (ray.IsValid)
            {
                result.ray = OptionRayf32.FromNullable(new Rayf32
                {
                    origin = Point3f32.From(ray.Origin),
                    direction = Vector3f32.From(ray.Direction),
                });
            }
            return result;
        }
    }

    [Serializable]
    public struct Matrix4f32
    {
        public float m0;
        public float m1;
        public float m2;
        public float m3;
        public float m4;
        public float m5;
        public float m6;
        public float m7;
        public float m8;
        public float m9;
        public float m10;
        public float m11;
        public float m12;
        public float m13;
        public float m14;
        public float m15;

        public static Matrix4f32 From(UnityEngine.Matrix4x4 matrix)
        {
            // Copies column by column: m0 to m3 hold column 0, m4 to m7 hold column 1, and so on.
            // Unity's translation in m03, m13 and m23 therefore lands in m12, m13 and m14.
            return new Matrix4f32
            {
                m0 = matrix.m00,
                m1 = matrix.m10,
                m2 = matrix.m20,
                m3 = matrix.m30,
                m4 = matrix.m01,
                m5 = matrix.m11,
                m6 = matrix.m21,
                m7 = matrix.m31,
                m8 = matrix.m02,
                m9 = matrix.m12,
                m10 = matrix.m22,
                m11 = matrix.m32,
                m12 = matrix.m03,
                m13 = matrix.m13,
                m14 = matrix.m23,
                m15 = matrix.m33,
            };
        }
    }

    /// <summary>
    /// Same fields as Vector3f32 but a distinct type, so a point and a direction cannot be swapped
    /// without an explicit conversion.
    /// </summary>
    [Serializable]
    public struct Point3f32
    {
        public float x, y, z;

        public static Point3f32 From(UnityEngine.Vector3 vector)
        {
            return new Point3f32
            {
                x = vector.x,
                y = vector.y,
                z = vector.z,
            };
        }

        public UnityEngine.Vector3 ToUnity()
        {
            return new UnityEngine.Vector3 { x = x, y = y, z = z };
        }
    }

    [Serializable]
    public struct Vector3f32
    {
        /// <summary>
        /// Field order matters: SliceVector3f32 reads these values by casting a raw pointer, so
        /// each element must be three consecutive floats x, y, z.
        /// </summary>
        public float x, y, z;

        public static Vector3f32 From(UnityEngine.Vector3 vector)
        {
            return new Vector3f32
            {
                x = vector.x,
                y = vector.y,
                z = vector.z,
            };
        }

        public UnityEngine.Vector3 ToUnity()
        {
            return new UnityEngine.Vector3 { x = x, y = y, z = z };
        }
    }
}
