/*
 * Reads recorded world data through a native reader built from a connector handle. Queries take
 * either a time range (UserInTimeRange) or a single time (UserAtTime) and deliver results by
 * invoking a callback, rather than by return value. An opaque user_data pointer is passed along
 * with each callback. Most queries come in pairs: the delegate form checks the returned Error and
 * throws InteropException, while the IntPtr form forwards a raw function pointer and raises
 * nothing itself. The generic path chains GenericDescriptor, which yields a Descriptor, into
 * GenericCount and GenericData.
 */
namespace Ocumen.Piglet
{
    using Tobii.XR.Common;

    using System;

    public class WorldReader : IDisposable
    {
        /// <summary>
        /// connector is a raw handle of the type WorldConnector.Context returns; this reader stores
        /// only its own handle and never disposes the connector, which stays with the caller.
        /// </summary>
        public static WorldReader FromConnector(IntPtr connector)
        {
            var new_instance = new WorldReader();

            // Passing the field by ref lets the native call write the new handle straight into
            // this instance; on failure the half-built instance is dropped and only the exception
            // escapes.
            Error error = Interop.world_reader_from_connector(ref new_instance._context, connector);

            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }

            return new_instance;
        }

        /// <summary>
        /// _context goes by reference so the native destroy call can update it; a failed destroy
        /// throws, so a using block can end with an exception from Dispose itself.
        /// </summary>
        public void Dispose()
        {
            Error error = Interop.world_reader_destroy(ref _context);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        /// <summary>
        /// Takes nothing but the handle and throws on any non-Success result, so a caller that
        /// polls it repeatedly has to catch to keep polling.
        /// </summary>
        public void ReadIncremental()
        {
            Error error = Interop.world_reader_read_incremental(_context);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        /// <summary>
        /// user is a plain ulong argument distinct from user_data; user_data is handed to the
        /// native call untouched together with the callback.
        /// </summary>
        public void TrackedData(TrackedDataCallback callback,
            ulong user,
            System.IntPtr user_data)
        {
            Error error = Interop.world_reader_tracked_data(_context,
                callback,
                user,
                user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        /// <summary>
        /// Raw-pointer form: callback must already be a native-callable function pointer, such as
        /// one from Marshal.GetFunctionPointerForDelegate, and this method examines no Error.
        /// </summary>
        public void TrackedData(System.IntPtr callback,
            ulong user,
            System.IntPtr user_data)
        {
            Interop.world_reader_tracked_data(_context,
                callback,
                user,
                user_data);
        }

        /// <summary>
        /// Same argument order as TrackedData: callback, then user, then user_data.
        /// </summary>
        public void TrackedWellKnowns(TrackedWellKnownsTypedCallback callback,
            ulong user,
            System.IntPtr user_data)
        {
            Error error = Interop.world_reader_tracked_well_knowns(_context,
                callback,
                user,
                user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        public void TrackedWellKnowns(System.IntPtr callback,
            ulong user,
            System.IntPtr user_data)
        {
            Interop.world_reader_tracked_well_knowns(_context,
                callback,
                user,
                user_data);
        }

        /// <summary>
        /// The argument order differs here: descriptor and user come before callback. The
        /// Descriptor can come from GenericDescriptor.
        /// </summary>
        public void TrackedWellKnownsInfo(Descriptor descriptor,
            ulong user,
            TrackedWellKnownsInfoCallback callback,
            System.IntPtr user_data)
        {
            Error error = Interop.world_reader_tracked_well_knowns_info(_context,
                descriptor,
                user,
                callback,
                user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        public void TrackedWellKnownsInfo(Descriptor descriptor,
            ulong user,
            System.IntPtr callback,
            System.IntPtr user_data)
        {
            Interop.world_reader_tracked_well_knowns_info(_context,
                descriptor,
                user,
                callback,
                user_data);
        }

        /// <summary>
        /// Needs neither a user nor a time: only the callback and the user_data it carries.
        /// </summary>
        public void ListUsers(UsersCallback callback,
            System.IntPtr user_data)
        {
            Error error = Interop.world_reader_list_users(_context,
                callback,
                user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        public void ListUsers(System.IntPtr callback,
            System.IntPtr user_data)
        {
            Interop.world_reader_list_users(_context,
                callback,
                user_data);
        }

        /// <summary>
        /// The Latest*For methods share one shape: meta selects the user and time range, callback
        /// receives the results, and user_data is forwarded unchanged.
        /// </summary>
        public void LatestObjectGeometriesFor(
            UserInTimeRange meta,
            ObjectGeometriesCallback callback,
            IntPtr user_data)
        {
            Error error = Interop.world_reader_latest_object_geometries_for(_context,
                meta,
                callback,
                user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        /// <summary>
        /// Swapping a delegate overload for this IntPtr one keeps the same three values but removes
        /// the InteropException this class would raise on failure.
        /// </summary>
        public void LatestObjectGeometriesFor(
            UserInTimeRange meta,
            IntPtr callback,
            IntPtr user_data)
        {
            Interop.world_reader_latest_object_geometries_for(_context,
                meta,
                callback,
                user_data);
        }

        public void LatestInstanceLifetimeFor(UserInTimeRange meta,
            InstanceLifetimeCallback callback,
            IntPtr user_data)
        {
            Error error = Interop.world_reader_latest_instance_lifetime_for(_context,
                meta,
                callback,
                user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        public void LatestInstanceLifetimeFor(UserInTimeRange meta,
            IntPtr callback,
            IntPtr user_data)
        {
            Interop.world_reader_latest_instance_lifetime_for(_context,
                meta,
                callback,
                user_data);
        }

        /// <summary>
        /// Object poses and object geometries are separate queries with separate callback types; a
        /// caller needing both issues two calls with the same meta.
        /// </summary>
        public void LatestObjectPosesFor(UserInTimeRange meta,
            ObjectPosesCallback callback,
            IntPtr user_data)
        {
            Error error = Interop.world_reader_latest_object_poses_for(_context,
                meta,
                callback,
                user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        public void LatestObjectPosesFor(UserInTimeRange meta,
            IntPtr callback,
            IntPtr user_data)
        {
            Interop.world_reader_latest_object_poses_for(_context,
                meta,
                callback,
                user_data);
        }

        public void LatestFrameNumbersFor(UserInTimeRange meta,
            FrameNumbersCallback callback,
            IntPtr user_data)
        {
            Error error = Interop.world_reader_latest_frame_numbers_for(_context,
                meta,
                callback,
                user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        public void LatestFrameNumbersFor(UserInTimeRange meta,
            IntPtr callback,
            IntPtr user_data)
        {
            Interop.world_reader_latest_frame_numbers_for(_context,
                meta,
                callback,
                user_data);
        }

        public void LatestHeadsetPosesFor(UserInTimeRange meta,
            HeadsetPosesCallback callback,
            IntPtr user_data)
        {
            Error error = Interop.world_reader_latest_headset_poses_for(_context,
                meta,
                callback,
                user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        public void LatestHeadsetPosesFor(UserInTimeRange meta,
            IntPtr callback,
            IntPtr user_data)
        {
            Interop.world_reader_latest_headset_poses_for(_context,
                meta,
                callback,
                user_data);
        }

        public void LatestAdvancedGazeFor(UserInTimeRange meta,
            AdvancedGazeCallback callback,
            IntPtr user_data)
        {
            Error error = Interop.world_reader_latest_advanced_gaze_for(_context,
                meta,
                callback,
                user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        public void LatestAdvancedGazeFor(UserInTimeRange meta,
            IntPtr callback,
            IntPtr user_data)
        {
            Interop.world_reader_latest_advanced_gaze_for(_context,
                meta,
                callback,
                user_data);
        }

        /// <summary>
        /// Collider geometries and collider poses likewise come from two calls, each with its own
        /// callback type.
        /// </summary>
        public void LatestColliderGeometriesFor(UserInTimeRange meta,
            ColliderGeometriesCallback callback,
            IntPtr user_data)
        {
            Error error = Interop.world_reader_latest_collider_geometries_for(_context,
                meta,
                callback,
                user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        public void LatestColliderGeometriesFor(UserInTimeRange meta,
            IntPtr callback,
            IntPtr user_data)
        {
            Interop.world_reader_latest_collider_geometries_for(_context,
                meta,
                callback,
                user_data);
        }

        public void LatestColliderPosesFor(UserInTimeRange meta,
            ColliderPosesCallback callback,
            IntPtr user_data)
        {
            Error error = Interop.world_reader_latest_collider_poses_for(_context,
                meta,
                callback,
                user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        public void LatestColliderPosesFor(UserInTimeRange meta,
            IntPtr callback,
            IntPtr user_data)
        {
            Interop.world_reader_latest_collider_poses_for(_context,
                meta,
                callback,
                user_data);
        }

        public void LatestGizmos3dFor(UserInTimeRange meta,
            Gizmo3DCallback callback,
            IntPtr user_data)
        {
            Error error = Interop.world_reader_latest_gizmos_3d_for(_context,
                meta,
                callback,
                user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        public void LatestGizmos3dFor(UserInTimeRange meta,
            IntPtr callback,
            IntPtr user_data)
        {
            Interop.world_reader_latest_gizmos_3d_for(_context,
                meta,
                callback,
                user_data);
        }

        /// <summary>
        /// Image adds a byte track between meta and callback; the value is forwarded unchanged, so
        /// its valid range is set by the native side.
        /// </summary>
        public void Image(UserInTimeRange meta,
            byte track,
            ImageCallback callback,
            IntPtr user_data)
        {
            Error error = Interop.world_reader_image(_context,
                meta,
                track,
                callback,
                user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        public void Image(UserInTimeRange meta,
            byte track,
            IntPtr callback,
            IntPtr user_data)
        {
            Interop.world_reader_image(_context,
                meta,
                track,
                callback,
                user_data);
        }

        /// <summary>
        /// The video queries take a UserAtTime, a single point in time, instead of a range, plus a
        /// VideoTrack that picks the stream.
        /// </summary>
        public void VideoFramesMeta(UserAtTime meta,
            VideoTrack track,
            VideoMetaCallback callback,
            IntPtr user_data)
        {
            Error error = Interop.world_reader_video_frames_meta(_context,
                meta,
                track,
                callback,
                user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        public void VideoFramesMeta(UserAtTime meta,
            VideoTrack track,
            IntPtr callback,
            IntPtr user_data)
        {
            Interop.world_reader_video_frames_meta(_context,
                meta,
                track,
                callback,
                user_data);
        }

        public void VideoFrames(UserAtTime meta,
            VideoTrack track,
            VideoDataCallback callback,
            IntPtr user_data)
        {
            Error error = Interop.world_reader_video_frames(_context,
                meta,
                track,
                callback,
                user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        public void VideoFrames(UserAtTime meta,
            VideoTrack track,
            IntPtr callback,
            IntPtr user_data)
        {
            Interop.world_reader_video_frames(_context,
                meta,
                track,
                callback,
                user_data);
        }

        /// <summary>
        /// Same parameters and the same VideoDataCallback type as VideoFrames, so one handler can
        /// serve both.
        /// </summary>
        public void VideoFrameSingleOnly(UserAtTime meta,
            VideoTrack track,
            VideoDataCallback callback,
            IntPtr user_data)
        {
            Error error = Interop.world_reader_video_frame_single_only(_context,
                meta,
                track,
                callback,
                user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        public void VideoFrameSingleOnly(UserAtTime meta,
            VideoTrack track,
            IntPtr callback,
            IntPtr user_data)
        {
            Interop.world_reader_video_frame_single_only(_context,
                meta,
                track,
                callback,
                user_data);
        }

        /// <summary>
        /// Addressed by user_id and track alone, with no time value, and still reports through a
        /// VideoDataCallback.
        /// </summary>
        public void VideoFrameInitPacket(UInt64 user_id,
            VideoTrack track,
            VideoDataCallback callback,
            IntPtr user_data)
        {
            Error error = Interop.world_reader_video_frame_init_packet(_context,
                user_id,
                track,
                callback,
                user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        public void VideoFrameInitPacket(UInt64 user_id,
            VideoTrack track,
            IntPtr callback,
            IntPtr user_data)
        {
            Interop.world_reader_video_frame_init_packet(_context,
                user_id,
                track,
                callback,
                user_data);
        }

        /// <summary>
        /// Builds a Descriptor from a class name, a property name, an instance ID and a user. That
        /// Descriptor is what GenericCount, GenericData and TrackedWellKnownsInfo accept.
        /// </summary>
        public void GenericDescriptor(string cls,
            string prop,
            InstanceID id,
            ulong user,
            out Descriptor descriptor)
        {
            Error error = Interop.world_reader_generic_descriptor(_context,
                cls,
                prop,
                id,
                user,
                out descriptor);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        /// <summary>
        /// The parameter names mark both bounds as inclusive. Calling this first with the same
        /// descriptor and bounds gives a count that can size the buffers GenericData fills. For
        /// example, with samples at 100, 150 and 200 and bounds 100 to 200, all three would count
        /// if both ends are included.
        /// </summary>
        public void GenericCount(Descriptor descriptor,
            SystemTimestamp first_inclusive,
            SystemTimestamp last_inclusive,
            out UInt32 count)
        {
            Error error = Interop.world_reader_generic_count(_context,
                descriptor,
                first_inclusive,
                last_inclusive,
                out count);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        /// <summary>
        /// times is a writable slice for timestamps, and data is a raw pointer to caller-provided
        /// memory for the payload; this method does no size check, so sizing both is up to the
        /// caller.
        /// </summary>
        public void GenericData(Descriptor descriptor,
            SystemTimestamp first_inclusive,
            SystemTimestamp last_inclusive,
            SliceMutSystemTimestamp times,
            IntPtr data)
        {
            Error error = Interop.world_reader_generic_data(_context,
                descriptor,
                first_inclusive,
                last_inclusive,
                times,
                data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        /// <summary>
        /// The managed SystemTimestamp[] goes straight to an Interop overload taking an array; no
        /// Error is examined here.
        /// </summary>
        public void GenericData(Descriptor descriptor,
            SystemTimestamp first_inclusive,
            SystemTimestamp last_inclusive,
            SystemTimestamp[] times,
            IntPtr data)
        {
            Interop.world_reader_generic_data(_context,
                descriptor,
                first_inclusive,
                last_inclusive,
                times,
                data);
        }

        /// <summary>
        /// times is not copied here, so the NativeArray must stay allocated until the call returns.
        /// </summary>
        public void GenericData(Descriptor descriptor,
            SystemTimestamp first_inclusive,
            SystemTimestamp last_inclusive,
            Unity.Collections.NativeArray<SystemTimestamp> times,
            IntPtr data)
        {
            Interop.world_reader_generic_data(_context,
                descriptor,
                first_inclusive,
                last_inclusive,
                times,
                data);
        }

        /// <summary>
        /// Fills the out struct from the native reader and throws on failure.
        /// </summary>
        public void RecordingInformation(out RecordingInformation recording_information)
        {
            Error error = Interop.world_reader_recording_information(_context,
                out recording_information);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }


        /// <summary>
        /// Other wrappers' IntPtr parameters can take this handle, while the reader still owns it
        /// and releases it in Dispose.
        /// </summary>
        public IntPtr Context
        {
            get
            {
                return _context;
            }
        }

        /// <summary>
        /// Private, so instances come only from FromConnector, which fills _context before
        /// returning.
        /// </summary>
        private WorldReader() { }

        /// <summary>
        /// Zero until the native create call writes a handle through the ref argument.
        /// </summary>
        private IntPtr _context = IntPtr.Zero;
    }
}
