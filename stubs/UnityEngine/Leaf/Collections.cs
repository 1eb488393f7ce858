// Stand-in for Unity.Collections: NativeArray over unmanaged memory, so native code can be handed a pointer that stays put.
using System;

namespace Unity.Collections
{
    /// <summary>
    /// An array in unmanaged memory: its length and the pointer that native code is handed. The
    /// program only passes them on; nothing in it allocates one.
    /// </summary>
    public unsafe struct NativeArray<T> where T : struct
    {
        private sealed class Block { public void* Pointer; }

        private readonly Block _block;
        private readonly int _length;

        public int Length => _length;
        public bool IsCreated => _block != null && _block.Pointer != null;

        internal void* Pointer => IsCreated
            ? _block.Pointer
            : throw new ObjectDisposedException("The NativeArray has been deallocated or was never allocated.");
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    /// <summary>Lets a job struct hold a raw pointer.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NativeDisableUnsafePtrRestrictionAttribute : Attribute { }

    public static class NativeArrayUnsafeUtility
    {
        /// <summary>The array's memory.</summary>
        public static unsafe void* GetUnsafeReadOnlyPtr<T>(this NativeArray<T> nativeArray) where T : struct => nativeArray.Pointer;
        public static unsafe void* GetUnsafePtr<T>(this NativeArray<T> nativeArray) where T : struct => nativeArray.Pointer;
    }
}
