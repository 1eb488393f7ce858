// Stand-in for Unity.Collections: NativeArray over unmanaged memory, so native code can be handed a pointer that stays put.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    public enum Allocator
    {
        Persistent = 4,
    }

    /// <summary>
    /// Copies share the memory; Dispose frees it for all of them. Elements must hold no managed
    /// references.
    /// </summary>
    public unsafe struct NativeArray<T> : IDisposable where T : struct
    {
        private sealed class Block { public void* Pointer; }

        private readonly Block _block;
        private readonly int _length;

        /// <summary>Zero-filled.</summary>
        public NativeArray(int length, Allocator allocator)
        {
            if (length < 0) throw new ArgumentOutOfRangeException(nameof(length), "Length must be >= 0");
            if (RuntimeHelpers.IsReferenceOrContainsReferences<T>())
                throw new InvalidOperationException($"{typeof(T)} used in NativeArray<{typeof(T)}> must be unmanaged (contain no managed types).");
            _length = length;
            _block = new Block { Pointer = NativeMemory.AllocZeroed((nuint)Math.Max(length, 1), (nuint)Unsafe.SizeOf<T>()) };
        }

        public int Length => _length;
        public bool IsCreated => _block != null && _block.Pointer != null;

        public T this[int index]
        {
            get => Unsafe.Read<T>(Address(index));
            set => Unsafe.Write(Address(index), value);
        }

        public void Dispose()
        {
            NativeMemory.Free(Pointer);
            _block.Pointer = null;
        }

        internal void* Pointer => IsCreated
            ? _block.Pointer
            : throw new ObjectDisposedException("The NativeArray has been deallocated or was never allocated.");

        private void* Address(int index)
        {
            if ((uint)index >= (uint)_length) throw new IndexOutOfRangeException($"Index {index} is out of range of '{_length}' Length.");
            return (byte*)Pointer + (long)index * Unsafe.SizeOf<T>();
        }
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    /// <summary>Lets a job struct hold a raw pointer.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NativeDisableUnsafePtrRestrictionAttribute : Attribute { }

    public static class NativeArrayUnsafeUtility
    {
        /// <summary>The array's memory, valid until it is disposed.</summary>
        public static unsafe void* GetUnsafeReadOnlyPtr<T>(this NativeArray<T> nativeArray) where T : struct => nativeArray.Pointer;
    }
}
