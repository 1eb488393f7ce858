/*
 * Same pointer-and-count shape as SliceVector3f32, but over int values, the form ObjectGeometry
 * takes for indices. It borrows the memory and never frees it.
 */
namespace Tobii.XR.Common
{
    using System;
    using System.Collections.Generic;

    using Unity.Collections;
    using Unity.Collections.LowLevel.Unsafe;

    [Serializable]
    public struct Slicei32: IEnumerable<int>
    {
        [NativeDisableUnsafePtrRestriction]
        IntPtr data;
        UInt64 len;

        public Slicei32(System.Runtime.InteropServices.GCHandle handle,
            UInt64 count)
        {
            data = handle.AddrOfPinnedObject();
            len = count;
        }

        public Slicei32(IntPtr handle,
            UInt64 count)
        {
            data = handle;
            len = count;
        }

        public unsafe Slicei32(NativeArray<int> handle)
        {
            // GetUnsafeReadOnlyPtr points into the NativeArray's own buffer, valid only until that
            // array is disposed, and the slice only reads through it.
            data = (IntPtr)NativeArrayUnsafeUtility.GetUnsafeReadOnlyPtr(handle);
            len = (ulong)handle.Length;
        }

        public unsafe int this[int i]
        {
            get {
                // With Count 3, indices 0 to 2 read ptr[0] to ptr[2] and i = 3 throws; the
                // enumerator walks 0 to len-1 through this indexer, so each step repeats this
                // check.
                if (i >= Count) {
                    throw new IndexOutOfRangeException();
                }

                var ptr = (int*)data.ToPointer();
                return ptr[i];
            }
        }

        public System.Int32 Count => (System.Int32)len;

        public IEnumerator<int> GetEnumerator()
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
