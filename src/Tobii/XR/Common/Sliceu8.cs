/*
 * Read-only byte view over memory it does not own, made from a pinned GCHandle, a raw pointer or a
 * NativeArray; that memory must outlive the slice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace Tobii.XR.Common
{
    [Serializable]
    public struct Sliceu8 : IEnumerable<byte>
    {
        [NativeDisableUnsafePtrRestriction] private IntPtr data;
        readonly ulong len;

        public Sliceu8(System.Runtime.InteropServices.GCHandle handle, ulong count)
        {
            data = handle.AddrOfPinnedObject();
            len = count;
        }

        public Sliceu8(IntPtr handle, ulong count)
        {
            data = handle;
            len = count;
        }

        public unsafe Sliceu8(NativeArray<byte> handle)
        {
            // Takes the NativeArray's read-only pointer, which matches the getter-only indexer.
            data = new IntPtr(NativeArrayUnsafeUtility.GetUnsafeReadOnlyPtr(handle));
            len = (ulong)handle.Length;
        }

        public unsafe byte this[int i]
        {
            get
            {
                // An index at or past Count throws before the pointer is read.
                if (i >= Count)
                {
                    throw new IndexOutOfRangeException();
                }

                var ptr = (byte*)data.ToPointer();
                return ptr[i];
            }
        }

        /// <summary>
        /// Count is the stored length as an int, so an empty slice yields nothing when enumerated.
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
