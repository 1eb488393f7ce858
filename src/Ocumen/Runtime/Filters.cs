/*
 * Marshals eye-tracking samples and camera frames into a native pipeline, then reads the
 * pipeline's per-algorithm results back into managed time series. DataWindow.Tick adds one frame
 * record per call. It also drains every queued TobiiXR advanced sample through
 * AdvancedEyeTrackingData.From and trims both queues to a trailing time window. Pipeline wraps the
 * native executor handle: Create must run first, Execute passes frame and eye arrays through
 * Interop, and QueryResult asks for the result length before filling a TimeSeries. The Interop
 * overloads pin managed arrays with fixed or take NativeArray pointers, wrap them in
 * pointer-plus-length slice structs, and hand those to the native entry points.
 */
using Ocumen.Runtime;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Tobii.XR;
using UnityEngine;

namespace Ocumen.Runtime
{
    /// <summary>
    /// One eye-tracking sample in the layout handed to native code through
    /// SliceAdvancedEyeTrackingData. C# structs default to sequential layout, so the field order
    /// and types decide the bytes the native side receives.
    /// </summary>
    [Serializable]
    public struct AdvancedEyeTrackingData
    {
        public SystemTimestamp system_timestamp;

        /// <summary>
        /// Copied unchanged from the TobiiXR sample, unlike system_timestamp, which is wrapped in
        /// SystemTimestamp.
        /// </summary>
        public Int64 device_timestamp;

        public AdvancedPerEyeData left;

        public AdvancedPerEyeData right;

        /// <summary>
        /// Empty (is_some 0) when TobiiXR marks the convergence distance as invalid.
        /// </summary>
        public Optionf32 convergence_distance;

        /// <summary>
        /// Turns TobiiXR's separate validity flags into option fields. An invalid pupil diameter or
        /// position guide becomes an empty option instead of carrying the raw value.
        /// </summary>
        private static AdvancedPerEyeData ToAdvancedPerEyeData(
            TobiiXR_AdvancedPerEyeData data)
        {
            var pupil_diameter = data.PupilDiameterValid
                ? new float?(data.PupilDiameter)
                : null;

            var position_guide = data.PositionGuideValid
                ? new Vector2f32?(Vector2f32.From(data.PositionGuide))
                : null;

            return new AdvancedPerEyeData
            {
                gaze_ray = GazeRayf32.From(data.GazeRay),
                is_blinking = new Bool(data.IsBlinking),
                pupil_diameter = Optionf32
			        .FromNullable(pupil_diameter),
                position_guide = OptionVector2f32
			        .FromNullable(position_guide)
            };
        }

        /// <summary>
        /// Used by DataWindow.Tick for each dequeued sample. Both eyes go through
        /// ToAdvancedPerEyeData, so left and right get the same validity handling.
        /// </summary>
        public static AdvancedEyeTrackingData From(
            TobiiXR_AdvancedEyeTrackingData data)
        {
            var convergence_distance = data.ConvergenceDistanceIsValid
                ? new float?(data.ConvergenceDistance)
                : null;

            return new AdvancedEyeTrackingData
            {
                system_timestamp = SystemTimestamp.From(data.SystemTimestamp),

                device_timestamp = data.DeviceTimestamp,

                left = ToAdvancedPerEyeData(data.Left),

                right = ToAdvancedPerEyeData(data.Right),

                convergence_distance = Optionf32
                    .FromNullable(convergence_distance)
            };
        }
    }

    [Serializable]
    public struct AdvancedPerEyeData
    {
        public GazeRayf32 gaze_ray;

        public Bool is_blinking;

        public Optionf32 pupil_diameter;

        public OptionVector2f32 position_guide;
    }

    [Serializable]
    public struct FrameData
    {
        public SystemTimestamp system_timestamp;

        /// <summary>
        /// Filled by Matrix4f32.From, which stores the Unity matrix column by column.
        /// </summary>
        public Matrix4f32 camera_to_world_matrix;
    }

    /// <summary>
    /// Status codes returned by the native entry points; they cross the boundary as int. Pipeline
    /// treats only Ok (0) as success and throws on every other value.
    /// </summary>
    public enum FFIError : int
    {
        Ok = 0,
        PipelineConfigRead = 1,
        PipelineConfigWrite = 2,
        RejectedByProcessor = 3,
        InvalidData = 4,
        MissingAttachments = 5,
        IO = 6,
        NumberConversion = 7,
        FromUTF8 = 8,
        NullPointerPassed = 9,
        UTF8 = 10,
        PiplineInvalidState = 11,
        Commons = 12,
        InternalFilterMismatch = 13,
        OutOfBounds = 14,
        NotImplemented = 15,
        InvalidDowncast = 16,
        AlgorithmNotFound = 17,
        UncaughtPanic = 18,
        Implementation = 19,
        ImpossibleState = 20,
        Unknown = 21,
        InvalidConfiguration = 22,
        TryFromSlice = 23,
    }

    /// <summary>
    /// Element type requested from om_pipeline_query_result. Pipeline.QueryResult only ever picks
    /// Bool, U8, U32 or F32.
    /// </summary>
    public enum OutputType : int
    {
        Void = 0,
        Bool = 1,
        U8 = 2,
        U32 = 3,
        F32 = 4,
        VecF32x32 = 5,
    }

    /// <summary>
    /// Simple struct with the capabilities similar to Rust's mutable slice so comparsion between FFI calls and GCHandle.Alloc could be made.
    /// </summary>
    [Serializable]
    public struct SliceFrameData : System.Collections.Generic.IEnumerable<FrameData>
    {
        /// <summary>
        /// Raw address of the first element. The slice owns nothing, so the memory must stay pinned
        /// or allocated for as long as the slice is used.
        /// </summary>
        [Unity.Collections.LowLevel.Unsafe.NativeDisableUnsafePtrRestriction]
        IntPtr data;

        ulong len;

        /// <summary>
        /// AddrOfPinnedObject needs a handle allocated as Pinned. The count is taken as given and
        /// is not checked against the pinned array.
        /// </summary>
        public SliceFrameData(GCHandle handle, ulong count)
        {
            data = handle.AddrOfPinnedObject();
            len = count;
        }

        public SliceFrameData(IntPtr handle, ulong count)
        {
            data = handle;
            len = count;
        }

        /// <summary>
        /// Uses the read-only pointer because this slice only carries input to native code; len is
        /// the array's element count.
        /// </summary>
        public unsafe SliceFrameData(
            Unity.Collections.NativeArray<FrameData> handle)
        {
            data = new IntPtr(
                Unity.Collections.LowLevel.Unsafe.NativeArrayUnsafeUtility
                    .GetUnsafeReadOnlyPtr(handle));

            len = (ulong)handle.Length;
        }

        /// <summary>
        /// Reads straight from the pointer after comparing i with Count. For example, with Count 3,
        /// indices 0 to 2 are read and 3 throws.
        /// </summary>
        public unsafe FrameData this[int i]
        {
            get
            {
                if (i >= Count)
                    throw new IndexOutOfRangeException();

                var span = (FrameData*)data.ToPointer();
                return span[i];
            }
        }

        /// <summary>
        /// Casts the ulong length down to int, so the length must fit in an int.
        /// </summary>
        public int Count => (int)len;

        /// <summary>
        /// Yields a copy of each element in order, through the bounds-checked indexer.
        /// </summary>
        public System.Collections.Generic.IEnumerator<FrameData> GetEnumerator()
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
    /// Simple struct with the capabilities similar to Rust's mutable slice so comparsion between FFI calls and GCHandle.Alloc could be made.
    /// </summary>
    [Serializable]
    public struct SliceAdvancedEyeTrackingData : System.Collections.Generic.IEnumerable<AdvancedEyeTrackingData>
    {
        [Unity.Collections.LowLevel.Unsafe.NativeDisableUnsafePtrRestriction]
        IntPtr data;

        ulong len;

        /// <summary>
        /// Same pointer-plus-length scheme as SliceFrameData, here over AdvancedEyeTrackingData
        /// elements, whose size and layout come from the struct definition above.
        /// </summary>
        public SliceAdvancedEyeTrackingData(GCHandle handle, ulong count)
        {
            data = handle.AddrOfPinnedObject();
            len = count;
        }

        public SliceAdvancedEyeTrackingData(IntPtr handle, ulong count)
        {
            data = handle;
            len = count;
        }

        public unsafe SliceAdvancedEyeTrackingData(
            Unity.Collections.NativeArray<AdvancedEyeTrackingData> handle)
        {
            data = new IntPtr(
                Unity.Collections.LowLevel.Unsafe.NativeArrayUnsafeUtility
                    .GetUnsafeReadOnlyPtr(handle));

            len = (ulong)handle.Length;
        }

        public unsafe AdvancedEyeTrackingData this[int i]
        {
            get
            {
                if (i >= Count)
                    throw new IndexOutOfRangeException();

                var span = (AdvancedEyeTrackingData*)data.ToPointer();
                return span[i];
            }
        }

        public int Count => (int)len;

        public System.Collections.Generic.IEnumerator<AdvancedEyeTrackingData> GetEnumerator()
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
    /// Carries a typed error value, and the message embeds its ToString. For example,
    /// FFIError.InvalidData gives "Something went wrong: InvalidData".
    /// </summary>
    public class InteropException<T> : Exception
    {
        public T Error { get; private set; }

        public InteropException(T error)
                : base($"Something went wrong: {error}")
        {
            Error = error;
        }
    }

    public static class Interop
    {
        /// <summary>
        /// Library name that every DllImport here resolves against; all the externs use the Cdecl
        /// calling convention.
        /// </summary>
        public const string NativeLib = "ocumen_runtime";

        /// <summary>
        /// The native side writes the new executor handle through the ref parameter.
        /// Pipeline.Create passes its own field, so the handle lands there directly.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern FFIError om_pipeline_executor_create(
            ref IntPtr pipeline_executor_ptr,
            string pipeline_definition
        );

        /// <summary>
        /// Both managed arrays are pinned only for the duration of the fixed block. That is why the
        /// slices are built and the native call is made inside it; once the block ends, the garbage
        /// collector may move the arrays again.
        /// </summary>
        public static FFIError om_pipeline_executor_run(
            IntPtr pipeline_executor_ptr,
            FrameData[] frame_data,
            AdvancedEyeTrackingData[] advanced_data
        )
        {
            unsafe
            {
                // For an empty array, fixed yields a null pointer, so the slice carries a null
                // address with length 0.
                fixed (void* frameDataPtr = frame_data)
                fixed (void* advancedDataPtr = advanced_data)
                {
                    var frame_data_view = new SliceFrameData(
                        new IntPtr(frameDataPtr), (ulong)frame_data.Length);

                    var advanced_data_view = new SliceAdvancedEyeTrackingData(
                        new IntPtr(advancedDataPtr), (ulong)advanced_data.Length);

                    return om_pipeline_executor_run(
                        pipeline_executor_ptr,
                        frame_data_view,
                        advanced_data_view
                    );
                }
            }
        }

        /// <summary>
        /// NativeArray memory is unmanaged and does not move, so no pinning is needed. Both arrays
        /// only have to stay allocated until the call returns.
        /// </summary>
        public static FFIError om_pipeline_executor_run(
            IntPtr pipeline_executor_ptr,
            Unity.Collections.NativeArray<FrameData> frame_data,
            Unity.Collections.NativeArray<AdvancedEyeTrackingData> advanced_data
        )
        {
            var frame_data_view = new SliceFrameData(frame_data);
            var advanced_data_view = new SliceAdvancedEyeTrackingData(advanced_data);

            return om_pipeline_executor_run(
                pipeline_executor_ptr,
                frame_data_view,
                advanced_data_view
            );
        }

        /// <summary>
        /// The slice structs are passed by value, so native code receives each pointer-and-length
        /// pair directly.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern FFIError om_pipeline_executor_run(
            IntPtr pipeline_executor_ptr,
            SliceFrameData frame_data,
            SliceAdvancedEyeTrackingData advanced_data
        );

        /// <summary>
        /// Takes the handle by ref, so whatever value the native call writes back replaces the
        /// caller's copy.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern FFIError om_pipeline_executor_destroy(
            ref IntPtr pipeline_executor_ptr
        );

        /// <summary>
        /// Fills up to capacity entries: times and validities through the slices, and values
        /// through the raw values_ptr, whose element type is named by attribute_type. The number of
        /// entries written comes back in count_ptr.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern FFIError om_pipeline_query_result(
            IntPtr pipeline_executor_ptr,
            string algorithm_ptr,
            string attribute_ptr,
            OutputType attribute_type,
            SliceMutSystemTimestamp times,
            SliceMutBool validities,
            IntPtr values_ptr,
            uint capacity,
            out uint count_ptr
        );

        /// <summary>
        /// Same fixed-block pinning as the run overload. The timestamp and validity arrays are
        /// pinned only while the native call runs, while values_ptr must already point at memory
        /// that will not move.
        /// </summary>
        public static FFIError om_pipeline_query_result(
            IntPtr pipeline_executor_ptr,
            string algorithm_ptr,
            string attribute_ptr,
            OutputType attribute_type,
            SystemTimestamp[] times,
            Bool[] validities,
            IntPtr values_ptr,
            uint capacity,
            out uint count_ptr
        )
        {
            unsafe
            {
                fixed (void* timesPtr = times)
                fixed (void* validitiesPtr = validities)
                {
                    var times_view = new SliceMutSystemTimestamp(
                        new IntPtr(timesPtr), (ulong)times.Length);

                    var validities_view = new SliceMutBool(
                        new IntPtr(validitiesPtr), (ulong)validities.Length);

                    return om_pipeline_query_result(
                        pipeline_executor_ptr,
                        algorithm_ptr,
                        attribute_ptr,
                        attribute_type,
                        times_view,
                        validities_view,
                        values_ptr,
                        capacity,
                        out count_ptr
                    );
                }
            }
        }

        /// <summary>
        /// Uses the writable NativeArray pointers through SliceMutSystemTimestamp and SliceMutBool,
        /// because the native call fills these arrays.
        /// </summary>
        public static FFIError om_pipeline_query_result(
            IntPtr pipeline_executor_ptr,
            string algorithm_ptr,
            string attribute_ptr,
            OutputType attribute_type,
            Unity.Collections.NativeArray<SystemTimestamp> times,
            Unity.Collections.NativeArray<Bool> validities,
            IntPtr values_ptr,
            uint capacity,
            out uint count_ptr
        )
        {
            var times_view = new SliceMutSystemTimestamp(times);
            var validities_view = new SliceMutBool(validities);

            return om_pipeline_query_result(
                pipeline_executor_ptr,
                algorithm_ptr,
                attribute_ptr,
                attribute_type,
                times_view,
                validities_view,
                values_ptr,
                capacity,
                out count_ptr
            );
        }

        /// <summary>
        /// Reports how many results the named algorithm holds. Pipeline.QueryResult uses this both
        /// to size the TimeSeries and as the capacity of the follow-up query.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern FFIError om_pipeline_query_result_length(
            IntPtr pipeline_executor_ptr,
            string algorithm,
            out uint count_ptr
        );

        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern void _expose_vecf32x(
            VecFloatx32 x
        );
    }

    /// <summary>
    /// Simple struct with the capabilities similar to Rust's mutable slice so comparsion between FFI calls and GCHandle.Alloc could be made.
    /// </summary>
    [Serializable]
    public struct SliceMutSystemTimestamp : System.Collections.Generic.IEnumerable<SystemTimestamp>
    {
        [Unity.Collections.LowLevel.Unsafe.NativeDisableUnsafePtrRestriction]
        IntPtr data;

        ulong len;

        public SliceMutSystemTimestamp(GCHandle handle, ulong count)
        {
            data = handle.AddrOfPinnedObject();
            len = count;
        }

        public SliceMutSystemTimestamp(IntPtr handle, ulong count)
        {
            data = handle;
            len = count;
        }

        /// <summary>
        /// Unlike the input slices, this takes the writable pointer, because both native code and
        /// the setter write through it.
        /// </summary>
        public unsafe SliceMutSystemTimestamp(
            Unity.Collections.NativeArray<SystemTimestamp> handle)
        {
            data = new IntPtr(
                Unity.Collections.LowLevel.Unsafe.NativeArrayUnsafeUtility
                    .GetUnsafePtr(handle));

            len = (ulong)handle.Length;
        }

        public unsafe SystemTimestamp this[int i]
        {
            get
            {
                if (i >= Count)
                    throw new IndexOutOfRangeException();

                var span = (SystemTimestamp*)data.ToPointer();
                return span[i];
            }
            // Writes go straight to the underlying memory, so the source array or NativeArray sees
            // the change.
            set
            {
                if (i >= Count)
                    throw new IndexOutOfRangeException();

                var span = (SystemTimestamp*)data.ToPointer();
                span[i] = value;
            }
        }

        public int Count => (int)len;

        public System.Collections.Generic.IEnumerator<SystemTimestamp> GetEnumerator()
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
}

namespace Tobii.Ocumen.Filters
{
    /// <summary>
    /// Owns a native executor handle, destroyed by Dispose or else by the finalizer.
    /// </summary>
    public class Pipeline : IDisposable
    {
        /// <summary>
        /// Zero until Create gets a handle back; Dispose treats zero as nothing to destroy.
        /// </summary>
        IntPtr _handle = IntPtr.Zero;

        ~Pipeline()
        {
            Dispose();
        }

        /// <summary>
        /// Guarded on a non-zero handle, so a Pipeline whose creation never produced a handle skips
        /// the native call.
        /// </summary>
        public void Dispose()
        {
            if (_handle != IntPtr.Zero)
            {
                Interop.om_pipeline_executor_destroy(ref _handle);
            }
        }

        /// <summary>
        /// Private, so instances come only from Create.
        /// </summary>
        private Pipeline() { }

        /// <summary>
        /// The native call writes straight into pipeline._handle. On a non-Ok result the exception
        /// leaves the half-built instance to the finalizer, which calls destroy only if a non-zero
        /// handle was written.
        /// </summary>
        public static Pipeline Create(string config)
        {
            var pipeline = new Pipeline();
            var result = Interop.om_pipeline_executor_create(
                ref pipeline._handle, config);

            if (result != FFIError.Ok)
                throw new Exception("Error creating pipeline: " + result.ToString());

            return pipeline;
        }

        /// <summary>
        /// Forwards both arrays to the pinning overload of om_pipeline_executor_run and turns any
        /// non-Ok status into an exception that names the FFIError.
        /// </summary>
        public void Execute(FrameData[] frameData, AdvancedEyeTrackingData[] eyeTrackingData)
        {
            var result = Interop.om_pipeline_executor_run(_handle, frameData, eyeTrackingData);

            if (result != FFIError.Ok)
                throw new Exception("Error executing pipeline: " + result);
        }

        /// <summary>
        /// Makes two native calls: first for the result length, then the query itself with that
        /// length as capacity. For example, a length of 40 into a series of capacity 100 keeps the
        /// 100-element arrays, passes capacity 40, and sets Count to the number the native side
        /// reports back.
        /// </summary>
        public void QueryResult<T>(string algorithm, string attribute, TimeSeries<T> timeSeries)
            where T : struct
        {
            var attributeLengthResult = Interop.om_pipeline_query_result_length(
                _handle, algorithm, out uint resultLength);

            if (attributeLengthResult != FFIError.Ok)
                throw new Exception("Error querying for pipeline result: " + attributeLengthResult);

            // Maps T to the native output type. Char has no 2-byte output type and throws, as does
            // any other type.
            OutputType type = OutputType.F32;
            switch (Type.GetTypeCode(typeof(T)))
            {
                case TypeCode.Boolean: type = OutputType.Bool; break;
                case TypeCode.Char: throw new ArgumentOutOfRangeException("Unsupported type: " + typeof(T));
                case TypeCode.Byte: type = OutputType.U8; break;
                case TypeCode.UInt32: type = OutputType.U32; break;
                case TypeCode.Single: type = OutputType.F32; break;
                default: throw new ArgumentOutOfRangeException("Unsupported type: " + typeof(T));
            }

            // Count is reset before any native write, so if the query throws, the series reads as
            // empty and Get returns null for every index.
            timeSeries.Count = 0;
            // Grows the arrays only when they are shorter than resultLength; arrays that are
            // already large enough are reused as they are.
            timeSeries.EnsureCapacity(resultLength);

            // Values is pinned by hand because it crosses as a bare pointer, unlike Timestamps and
            // Validities, which the array overload pins with fixed.
            var valuesHandle = GCHandle.Alloc(timeSeries.Values, GCHandleType.Pinned);

            var errorCode = Interop.om_pipeline_query_result(
                _handle,
                algorithm,
                attribute,
                type,
                timeSeries.Timestamps,
                timeSeries.Validities,
                valuesHandle.AddrOfPinnedObject(),
                resultLength,
                out uint returnedLength
            );

            // Freed before the status check, so the pin is released on both the success path and
            // the error path.
            valuesHandle.Free();

            if (errorCode != FFIError.Ok)
                throw new Exception("Error querying for pipeline result: " + errorCode);

            // Count is the number the native call reported back, which can differ from the
            // requested length.
            timeSeries.Count = returnedLength;
        }
    }

    /// <summary>
    /// Three parallel arrays indexed together: entry i is Timestamps[i], Validities[i] and
    /// Values[i]. Only the first Count entries hold current results.
    /// </summary>
    public class TimeSeries<T>
        where T : struct
    {
        public SystemTimestamp[] Timestamps;
        public Bool[] Validities;
        public T[] Values;
        public uint Count;

        /// <summary>
        /// Count starts at 0, so a fresh series reports no values until QueryResult fills it.
        /// </summary>
        public TimeSeries(uint initialCapacity)
        {
            Timestamps = new SystemTimestamp[initialCapacity];
            Validities = new Bool[initialCapacity];
            Values = new T[initialCapacity];
        }

        /// <summary>
        /// Returns null for an index at or past Count, or for an entry whose validity byte is not
        /// 1. For example, with Count 5, Get(5) is null even when the arrays are longer.
        /// </summary>
        public T? Get(uint index)
        {
            if (index >= Count || !Validities[index].Is)
                return null;

            return Values[index];
        }

        /// <summary>
        /// Checks only Timestamps.Length, relying on the constructor and this method to keep all
        /// three arrays the same length. Growing replaces them with new zeroed arrays and does not
        /// copy old entries.
        /// </summary>
        public void EnsureCapacity(uint capacity)
        {
            if (Timestamps.Length >= capacity)
                return;

            Timestamps = new SystemTimestamp[capacity];
            Validities = new Bool[capacity];
            Values = new T[capacity];
        }
    }

    /// <summary>
    /// Keeps recent eye-tracking samples and per-call frame records in two oldest-first queues.
    /// Both are trimmed to a trailing window of _windowSizeUs, measured against the TobiiXR system
    /// timestamp.
    /// </summary>
    public class DataWindow
    {
        private readonly long _windowSizeUs;

        public readonly Queue<AdvancedEyeTrackingData> EyeTrackingData
                = new Queue<AdvancedEyeTrackingData>();

        public readonly Queue<FrameData> FrameData = new Queue<FrameData>();

        public DataWindow(long windowSizeUs)
        {
            _windowSizeUs = windowSizeUs;
        }

        public void Tick()
        {
            // Timestamp
            var timestamp = TobiiXR.Advanced.GetSystemTimestamp();

            // The frame record carries the same timestamp that is later used as the trimming
            // reference, so the frame added in this call survives the trim whenever _windowSizeUs
            // is not negative.
            FrameData.Enqueue(new FrameData
                {
                    system_timestamp = SystemTimestamp.From(timestamp),
                    camera_to_world_matrix = Matrix4f32.From(
                            CameraHelper.GetCameraTransform().localToWorldMatrix)
                }
            );

            // Fetch all queued data (Don't block)
            while (TobiiXR.Advanced.QueuedData.Count > 0)
            {
                // Dequeue removes each sample from TobiiXR's queue, so anything else that reads
                // QueuedData afterwards no longer sees it.
                var queued = TobiiXR.Advanced.QueuedData.Dequeue();
                EyeTrackingData.Enqueue(AdvancedEyeTrackingData.From(queued));
            }

            // Gather data to keep in a specific time range
            var removalTimestamp = timestamp - _windowSizeUs;

            // Worked example: timestamp 10,000,000 with a window of 2,000,000 gives a cut-off of
            // 8,000,000; an entry stamped 7,999,999 is dropped and one stamped 8,000,000 stays.
            // Trimming stops at the first entry inside the window, so it relies on the queue being
            // ordered oldest first.
            while (EyeTrackingData.Count > 0)
            {
                var data = EyeTrackingData.Peek();
                if (data.system_timestamp.Value < removalTimestamp)
                    EyeTrackingData.Dequeue();
                else
                    break;
            }

            while (FrameData.Count > 0)
            {
                var data = FrameData.Peek();
                if (data.system_timestamp.Value < removalTimestamp)
                    FrameData.Dequeue();
                else
                    break;
            }
        }
    }
}
