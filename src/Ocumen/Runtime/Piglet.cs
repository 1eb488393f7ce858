/*
 * Defines the plain value types that cross the native boundary, along with conversions into them
 * from Unity and TobiiXR types. Optional values use a payload plus an is_some byte, booleans use a
 * one-byte Bool, and Matrix4f32 stores Unity matrices column by column. GazeRayf32 wraps an
 * optional ray that is left empty when TobiiXR flags the ray invalid. SliceMutBool gives writable
 * pointer-plus-length access to Bool elements for the native result queries.
 */
using System;
using System.Runtime.InteropServices;
using Tobii.XR;
using UnityEngine;

namespace Ocumen.Runtime
{
    /// <summary>
    /// The default value has an empty ray, which is exactly what From returns for an invalid
    /// TobiiXR gaze ray.
    /// </summary>
    [Serializable]
    public struct GazeRayf32
    {
        public OptionRayf32 ray;

        public static GazeRayf32 From(TobiiXR_GazeRay ray)
        {
            var result = new GazeRayf32();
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

        /// <summary>
        /// Copies column by column: m0 to m3 are Unity's first column (m00, m10, m20, m30). A
        /// translation stored in m03, m13 and m23 therefore ends up in m12, m13 and m14.
        /// </summary>
        public static Matrix4f32 From(Matrix4x4 matrix)
        {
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
                m15 = matrix.m33
            };
        }
    }

    /// <summary>
    /// Same three-float layout as Vector3f32; the two differ only in type. Both copy components
    /// straight across in From and in ToUnity.
    /// </summary>
    [Serializable]
    public struct Point3f32
    {
        public float x;
        public float y;
        public float z;

        public static Point3f32 From(Vector3 vector)
        {
            return new Point3f32
            {
                x = vector.x,
                y = vector.y,
                z = vector.z
            };
        }

        public Vector3 ToUnity()
        {
            return new Vector3
            {
                x = x,
                y = y,
                z = z
            };
        }
    }

    [Serializable]
    public struct Vector3f32
    {
        public float x;
        public float y;
        public float z;

        public static Vector3f32 From(Vector3 vector)
        {
            return new Vector3f32
            {
                x = vector.x,
                y = vector.y,
                z = vector.z
            };
        }

        public Vector3 ToUnity()
        {
            return new Vector3
            {
                x = x,
                y = y,
                z = z
            };
        }
    }

    [Serializable]
    public struct Vector2f32
    {
        public float x;
        public float y;

        public static Vector2f32 From(Vector2 vector)
        {
            return new Vector2f32
            {
                x = vector.x,
                y = vector.y
            };
        }

        public Vector2 ToUnity()
        {
            return new Vector2
            {
                x = x,
                y = y
            };
        }
    }

    [Serializable]
    public struct Rayf32
    {
        public Point3f32 origin;
        public Vector3f32 direction;
    }

    /// <summary>
    /// A single long, so the timestamp has a fixed 8-byte layout. Value reads and writes x0
    /// directly, and DataWindow compares it with the TobiiXR system timestamp.
    /// </summary>
    [Serializable]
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

        public long Value
        {
            get => x0;
            set => x0 = value;
        }
    }

    /// <summary>
    /// Passed by value to Interop._expose_vecf32x; holds 32 consecutive floats in x0 to x31.
    /// </summary>
    [Serializable]
    public struct VecFloatx32
    {
        public float x0;
        public float x1;
        public float x2;
        public float x3;
        public float x4;
        public float x5;
        public float x6;
        public float x7;
        public float x8;
        public float x9;
        public float x10;
        public float x11;
        public float x12;
        public float x13;
        public float x14;
        public float x15;
        public float x16;
        public float x17;
        public float x18;
        public float x19;
        public float x20;
        public float x21;
        public float x22;
        public float x23;
        public float x24;
        public float x25;
        public float x26;
        public float x27;
        public float x28;
        public float x29;
        public float x30;
        public float x31;
    }

    /// <summary>
    /// Simple struct with the capabilities similar to Rust's mutable slice so comparsion between FFI calls and GCHandle.Alloc could be made.
    /// </summary>
    [Serializable]
    public struct SliceMutBool : System.Collections.Generic.IEnumerable<Bool>
    {
        [Unity.Collections.LowLevel.Unsafe.NativeDisableUnsafePtrRestriction]
        IntPtr data;

        ulong len;

        /// <summary>
        /// The handle must be allocated as Pinned, because AddrOfPinnedObject needs a pinned
        /// object.
        /// </summary>
        public SliceMutBool(GCHandle handle, ulong count)
        {
            data = handle.AddrOfPinnedObject();
            len = count;
        }

        public SliceMutBool(IntPtr handle, ulong count)
        {
            data = handle;
            len = count;
        }

        /// <summary>
        /// Takes the writable pointer, since the indexer below writes through it.
        /// </summary>
        public unsafe SliceMutBool(
            Unity.Collections.NativeArray<Bool> handle)
        {
            data = new IntPtr(
                Unity.Collections.LowLevel.Unsafe.NativeArrayUnsafeUtility
                    .GetUnsafePtr(handle));

            len = (ulong)handle.Length;
        }

        /// <summary>
        /// Both accessors compare i with Count before dereferencing. The setter writes into the
        /// caller's memory, which is how values stored here reach the backing array.
        /// </summary>
        public unsafe Bool this[int i]
        {
            get
            {
                if (i >= Count)
                    throw new IndexOutOfRangeException();

                var span = (Bool*)data.ToPointer();
                return span[i];
            }
            set
            {
                if (i >= Count)
                    throw new IndexOutOfRangeException();

                var span = (Bool*)data.ToPointer();
                span[i] = value;
            }
        }

        public int Count => (int)len;

        public System.Collections.Generic.IEnumerator<Bool> GetEnumerator()
        {
            for (var i = 0; i < (int)len; ++i)
            {
                yield return this[i];
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// The default value is empty: is_some 0 and t 0. FromNullable(null) returns exactly that, and
    /// ToNullable reports a value only when is_some is 1, so any other byte reads as empty.
    /// </summary>
    [Serializable]
    public struct Optionf32
    {
        float t;

        // 0 = false, 1 = true
        byte is_some;

        public static Optionf32 FromNullable(float? nullable)
        {
            var opt = new Optionf32();
            if (nullable != null)
            {
                opt.is_some = 1;
                opt.t = (float)nullable;
            }

            return opt;
        }

        public float? ToNullable()
        {
            return is_some == 1 ? t : (float?)null;
        }
    }

    /// <summary>
    /// Same payload-plus-flag scheme as Optionf32, here with a Rayf32 payload.
    /// </summary>
    [Serializable]
    public struct OptionRayf32
    {
        Rayf32 t;

        // 0 = false, 1 = true
        byte is_some;

        public static OptionRayf32 FromNullable(Rayf32? nullable)
        {
            var opt = new OptionRayf32();
            if (nullable != null)
            {
                opt.is_some = 1;
                opt.t = (Rayf32)nullable;
            }

            return opt;
        }

        public Rayf32? ToNullable()
        {
            return is_some == 1 ? t : (Rayf32?)null;
        }
    }

    /// <summary>
    /// Same payload-plus-flag scheme as Optionf32, here with a Vector2f32 payload.
    /// </summary>
    [Serializable]
    public struct OptionVector2f32
    {
        Vector2f32 t;

        // 0 = false, 1 = true
        byte is_some;

        public static OptionVector2f32 FromNullable(Vector2f32? nullable)
        {
            var opt = new OptionVector2f32();
            if (nullable != null)
            {
                opt.is_some = 1;
                opt.t = (Vector2f32)nullable;
            }

            return opt;
        }

        public Vector2f32? ToNullable()
        {
            return is_some == 1 ? t : (Vector2f32?)null;
        }
    }

    /// <summary>
    /// Holds 1 for true and 0 for false in one byte. Is returns true only for 1, so any other byte
    /// read back from native memory counts as false.
    /// </summary>
    [Serializable]
    public struct Bool
    {
        private byte value;

        public Bool(bool b)
        {
            value = b ? (byte)1 : (byte)0;
        }

        public bool Is => value == 1;

        /// <summary>
        /// Built by setting the byte directly; equal to new Bool(true) and new Bool(false).
        /// </summary>
        public static readonly Bool True = new Bool { value = 1 };
        public static readonly Bool False = new Bool { value = 0 };
    }
}
