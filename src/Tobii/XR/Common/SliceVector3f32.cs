/*
 * Views a run of Vector3f32 values as a raw pointer and an element count, the form
 * WorldWriter.ObjectGeometry takes for vertices. The memory is borrowed: a GCHandle must stay
 * pinned, and a NativeArray undisposed, while the slice is used.
 */
namespace Tobii.XR.Common
{
    using System;
    using System.Collections.Generic;

    using Unity.Collections;
    using Unity.Collections.LowLevel.Unsafe;

    [Serializable]
    public struct SliceVector3f32: IEnumerable<Vector3f32>
    {
        [NativeDisableUnsafePtrRestriction]
        IntPtr data;
        UInt64 len;

        public SliceVector3f32(System.Runtime.InteropServices.GCHandle handle,
            UInt64 count)
        {
            // AddrOfPinnedObject throws InvalidOperationException unless the handle was allocated
            // with GCHandleType.Pinned.
            data = handle.AddrOfPinnedObject();
            len = count;
        }

        public SliceVector3f32(IntPtr handle,
            UInt64 count)
        {
            data = handle;
            len = count;
        }

        public unsafe SliceVector3f32(NativeArray<Vector3f32> handle)
        {
            data = (IntPtr)NativeArrayUnsafeUtility.GetUnsafeReadOnlyPtr(handle);
            len = (ulong)handle.Length;
        }

        public unsafe Vector3f32 this[int i]
        {
            get {
                if (i >= Count) {
                    throw new IndexOutOfRangeException();
                }

                var ptr = (Vector3f32*)data.ToPointer();
                return ptr[i];
            }
        }

        /// <summary>
        /// len is a UInt64 but is cast to Int32 unchecked, so a length of 2^31 would read back as
        /// -2147483648.
        /// </summary>
        public System.Int32 Count => (System.Int32)len;

        public IEnumerator<Vector3f32> GetEnumerator()
        {
            for (int i = 0; i < (int)len; i++)
            {
                yield return this[i];
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
