/*
 * Read-only view over a buffer of 64-bit values, described by a pointer and an element count, made
 * from a pinned GCHandle, an IntPtr or a NativeArray without copying.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.InteropServices;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace Tobii.XR.Common
{
    [Serializable]
    public struct Sliceu64 : IEnumerable<ulong>
    {
        [NativeDisableUnsafePtrRestriction] private IntPtr data;
        ulong len;

        public Sliceu64(GCHandle handle, ulong count)
        {
            data = handle.AddrOfPinnedObject();
            len = count;
        }

        public Sliceu64(IntPtr handle, ulong count)
        {
            data = handle;
            len = count;
        }

        public unsafe Sliceu64(NativeArray<ulong> handle)
        {
            // The read-only pointer is enough because the indexer has no setter.
            data = new IntPtr(NativeArrayUnsafeUtility.GetUnsafeReadOnlyPtr(handle));
            len = (ulong)handle.Length;
        }

        public unsafe ulong this[int i]
        {
            get
            {
                if (i >= Count)
                {
                    throw new IndexOutOfRangeException();
                }

                // Element i is read at byte offset i * 8; for example, index 2 reads bytes 16 to
                // 23.
                var ptr = (ulong*)data.ToPointer();
                return ptr[i];
            }
        }

        /// <summary>
        /// len counts elements, not bytes.
        /// </summary>
        public int Count => (int)len;

        public IEnumerator<ulong> GetEnumerator()
        {
            // Enumeration goes through the bounds-checked indexer.
            for (var i = 0; i < (int)len; i++)
                yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
