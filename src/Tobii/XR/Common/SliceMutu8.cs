/*
 * Writable view over a byte buffer it does not own or copy, built from a pinned GCHandle, a raw
 * IntPtr or a NativeArray, so the source must stay pinned or allocated while the slice is used.
 * The indexer reads and writes through the stored pointer, and enumeration yields each byte in
 * order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace Tobii.XR.Common
{
    [Serializable]
    public struct SliceMutu8 : IEnumerable<byte>
    {
        [NativeDisableUnsafePtrRestriction] private IntPtr data;
        readonly ulong len;

        public SliceMutu8(System.Runtime.InteropServices.GCHandle handle, ulong count)
        {
            data = handle.AddrOfPinnedObject();
            len = count;
        }

        public SliceMutu8(IntPtr handle, ulong count)
        {
            data = handle;
            len = count;
        }

        public unsafe SliceMutu8(NativeArray<byte> handle)
        {
            // Takes the NativeArray's writable pointer, because this slice's indexer has a setter.
            data = new IntPtr(NativeArrayUnsafeUtility.GetUnsafePtr(handle));
            len = (ulong)handle.Length;
        }

        public unsafe byte this[int i]
        {
            get
            {
                if (i >= Count)
                {
                    throw new IndexOutOfRangeException();
                }

                var ptr = (byte*)data.ToPointer();
                return ptr[i];
            }
            set
            {
                if (i >= Count)
                {
                    throw new IndexOutOfRangeException();
                }

                var ptr = (byte*)data.ToPointer();
                ptr[i] = value;
            }
        }

        /// <summary>
        /// Count narrows the 64-bit length to int, and both the indexer and the enumerator use it.
        /// </summary>
        public int Count => (int)len;

        public IEnumerator<byte> GetEnumerator()
        {
            for (var i = 0; i < (int)len; i++)
                yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
