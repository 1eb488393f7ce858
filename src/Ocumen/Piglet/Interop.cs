/*
 * Declares the raw P/Invoke entry points of the native library named by NativeLib, all using the
 * Cdecl calling convention. Nearly all of them return an Error code that callers must check
 * themselves, unlike the throwing wrappers in the other half of this partial class. Most
 * callback-taking reader functions are declared twice: once with a typed delegate the marshaler
 * converts to a function pointer, and once with a raw IntPtr for a function pointer the caller
 * manages. Handles travel as IntPtr. Constructors and destructors take them by reference, and
 * queries and writes take them by value.
 */
using System;
using System.Runtime.InteropServices;
using Tobii.XR.Common;

namespace Ocumen.Piglet
{
    public static partial class Interop
    {
        /// <summary>
        /// Shared by every DllImport in Interop. The runtime adds platform prefixes and suffixes,
        /// such as lib and .so or .dll, when it searches for the library file.
        /// </summary>
        public const string NativeLib = "ocumen_piglet";

        // Log Control

        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern void init_logging(LoggerConfiguration config);

        /// <summary>
        /// Passes a LogCallback delegate, which is marshaled to a function pointer only for the
        /// length of the call.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern void process_log_messages(LogCallback f);

        /// <summary>
        /// Raw-pointer overload of process_log_messages, for a function pointer the caller already
        /// owns.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern void process_log_messages(IntPtr f);
        

        // API inspection

        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern ulong api_guard();

        /// <summary>
        /// Returns a Version struct by value, with no Error code. Both version functions therefore
        /// cannot signal failure.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Version version_piglet();

        /// <summary>
        /// Same shape as version_piglet, returning a Version by value for version_postal.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Version version_postal();


        // A simple typepun function

        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Matrix4f32 math_matrix4_from_translation(float x, float y, float z);

        // World

        // world_writer_destroy

        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_writer_destroy(ref IntPtr context);

        /// <summary>
        /// The uri is marshaled with the default string rules. The handle comes back through
        /// `context`.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_writer_from_uri(ref IntPtr context, string uri);

        /// <summary>
        /// Delegate form. The marshaled pointer does not keep the delegate alive beyond this call.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_writer_from_callback(ref IntPtr context, DataCallback callback);

        /// <summary>
        /// IntPtr form, for a function pointer whose lifetime the caller manages.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_writer_from_callback(ref IntPtr context, IntPtr callback);


        // world_writer_handle_io

        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_writer_handle_io(IntPtr context);

        /// <summary>
        /// Takes the writer handle by value and returns an Error code.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_writer_flush(IntPtr context);


        // world_writer_*

        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_writer_frame_number(IntPtr context, UserAtTime user, ref FrameNumber data);

        /// <summary>
        /// The ref struct parameter is passed as a pointer to the caller's HeadsetPose.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_writer_headset_pose(IntPtr context, UserAtTime user, ref HeadsetPose data);

        /// <summary>
        /// AdvancedEyeTrackingData is passed by reference, matching the other single-record writes.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_writer_advanced_gaze(IntPtr context, UserAtTime user, ref AdvancedEyeTrackingData data);

        /// <summary>
        /// Slice structs such as SliceInstanceLifetime are passed by value and describe a pointer
        /// plus element count.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_writer_instance_lifetime(IntPtr context, UserAtTime user, SliceInstanceLifetime slice);

        /// <summary>
        /// Slice-taking write for object poses. The managed wrappers build the SliceObjectPose.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_writer_object_poses(IntPtr context, UserAtTime user, SliceObjectPose slice);

        /// <summary>
        /// Takes two independent slices, vertices and indices, in a single call.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_writer_object_geometry(IntPtr context, UserAtTime user, ObjectGeometry the_object, SliceVector3f32 vertices, Slicei32 indices);

        /// <summary>
        /// Slice-taking write for collider geometries.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_writer_collider_geometries(IntPtr context, UserAtTime user, SliceColliderGeometry slice);

        /// <summary>
        /// Slice-taking write for collider poses.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_writer_collider_poses(IntPtr context, UserAtTime user, SliceColliderPose slice);

        /// <summary>
        /// Slice-taking write for 3D gizmos.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_writer_gizmos_3d(IntPtr context, UserAtTime user, SliceGizmo3D slice);

        /// <summary>
        /// ImageDescriptor by reference plus the pixel bytes as a Sliceu8.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_writer_image(IntPtr context, UserAtTime user, ref ImageDescriptor image, Sliceu8 data);

        /// <summary>
        /// Takes a bare user id instead of a UserAtTime, unlike the other writes.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_writer_video_frame(IntPtr context, ulong user_id, ref VideoFrameDescriptor frame_data, Sliceu8 data);


        // generic

        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_writer_generic_descriptor(IntPtr context, DescriptorRequestFFI request, out Descriptor descriptor);

        /// <summary>
        /// `data` is an untyped pointer. Nothing at this boundary ties its size to `times` or to
        /// the descriptor.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_writer_generic_data(IntPtr context, Descriptor descriptor, SliceSystemTimestamp times, IntPtr data);


        // world_reader / world_connector

        // world_reader_destroy

        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_destroy(ref IntPtr context);

        /// <summary>
        /// Takes the connector handle by value and writes the new reader handle into `context`.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_from_connector(ref IntPtr context, IntPtr connector);

        // world_reader_read_*

        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_read_incremental(IntPtr context);

        /// <summary>
        /// Delegate form of the tracked-data query.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_tracked_data(IntPtr context, TrackedDataCallback callback, ulong user, IntPtr user_data);

        /// <summary>
        /// IntPtr form of the tracked-data query. It has no checked wrapper in the other half of
        /// the class.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_tracked_data(IntPtr context, IntPtr callback, ulong user, IntPtr user_data);

        /// <summary>
        /// Delegate form of the tracked-well-knowns query.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_tracked_well_knowns(IntPtr context, TrackedWellKnownsTypedCallback callback, ulong user, IntPtr user_data);

        /// <summary>
        /// IntPtr form of the tracked-well-knowns query.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_tracked_well_knowns(IntPtr context, IntPtr callback, ulong user, IntPtr user_data);

        /// <summary>
        /// Descriptor form of the well-knowns info query, with a typed callback.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_tracked_well_knowns_info(IntPtr context, Descriptor descriptor, ulong user, TrackedWellKnownsInfoCallback callback, IntPtr user_data);

        /// <summary>
        /// IntPtr form of the well-knowns info query.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_tracked_well_knowns_info(IntPtr context, Descriptor descriptor, ulong user, IntPtr callback, IntPtr user_data);


        // world_reader_list_* and *_for

        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_list_users(IntPtr context, UsersCallback callback, IntPtr user_data);

        /// <summary>
        /// IntPtr form of the user listing. The delegate form is declared just above.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_list_users(IntPtr context, IntPtr callback, IntPtr user_data);


        /// <summary>
        /// Every latest_*_for below comes as a delegate and IntPtr pair, and each takes a
        /// UserInTimeRange.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_latest_object_geometries_for(IntPtr context, UserInTimeRange meta, ObjectGeometriesCallback callback, IntPtr user_data);

        /// <summary>
        /// IntPtr form of the object-geometries query.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_latest_object_geometries_for(IntPtr context, UserInTimeRange meta, IntPtr callback, IntPtr user_data);


        /// <summary>
        /// Delegate form of the instance-lifetime query.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_latest_instance_lifetime_for(IntPtr context, UserInTimeRange meta, InstanceLifetimeCallback callback, IntPtr user_data);

        /// <summary>
        /// IntPtr form of the instance-lifetime query.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_latest_instance_lifetime_for(IntPtr context, UserInTimeRange meta, IntPtr callback, IntPtr user_data);


        /// <summary>
        /// Delegate form of the object-poses query.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_latest_object_poses_for(IntPtr context, UserInTimeRange meta, ObjectPosesCallback callback, IntPtr user_data);

        /// <summary>
        /// IntPtr form of the object-poses query.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_latest_object_poses_for(IntPtr context, UserInTimeRange meta, IntPtr callback, IntPtr user_data);


        /// <summary>
        /// Delegate form of the frame-numbers query.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_latest_frame_numbers_for(IntPtr context, UserInTimeRange meta, FrameNumbersCallback callback, IntPtr user_data);

        /// <summary>
        /// IntPtr form of the frame-numbers query.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_latest_frame_numbers_for(IntPtr context, UserInTimeRange meta, IntPtr callback, IntPtr user_data);


        /// <summary>
        /// Delegate form of the headset-poses query.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_latest_headset_poses_for(IntPtr context, UserInTimeRange meta, HeadsetPosesCallback callback, IntPtr user_data);

        /// <summary>
        /// IntPtr form of the headset-poses query.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_latest_headset_poses_for(IntPtr context, UserInTimeRange meta, IntPtr callback, IntPtr user_data);


        /// <summary>
        /// Delegate form of the advanced-gaze query.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_latest_advanced_gaze_for(IntPtr context, UserInTimeRange meta, AdvancedGazeCallback callback, IntPtr user_data);

        /// <summary>
        /// IntPtr form of the advanced-gaze query.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_latest_advanced_gaze_for(IntPtr context, UserInTimeRange meta, IntPtr callback, IntPtr user_data);


        /// <summary>
        /// Delegate form of the collider-geometries query.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_latest_collider_geometries_for(IntPtr context, UserInTimeRange meta, ColliderGeometriesCallback callback, IntPtr user_data);

        /// <summary>
        /// IntPtr form of the collider-geometries query.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_latest_collider_geometries_for(IntPtr context, UserInTimeRange meta, IntPtr callback, IntPtr user_data);


        /// <summary>
        /// Delegate form of the collider-poses query.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_latest_collider_poses_for(IntPtr context, UserInTimeRange meta, ColliderPosesCallback callback, IntPtr user_data);

        /// <summary>
        /// IntPtr form of the collider-poses query.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_latest_collider_poses_for(IntPtr context, UserInTimeRange meta, IntPtr callback, IntPtr user_data);


        /// <summary>
        /// Delegate form of the gizmo query.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_latest_gizmos_3d_for(IntPtr context, UserInTimeRange meta, Gizmo3DCallback callback, IntPtr user_data);

        /// <summary>
        /// IntPtr form of the gizmo query.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_latest_gizmos_3d_for(IntPtr context, UserInTimeRange meta, IntPtr callback, IntPtr user_data);


        /// <summary>
        /// `track` is a single byte here, not a VideoTrack.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_image(IntPtr context, UserInTimeRange meta, byte track, ImageCallback callback, IntPtr user_data);

        /// <summary>
        /// IntPtr form of the image query.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_image(IntPtr context, UserInTimeRange meta, byte track, IntPtr callback, IntPtr user_data);


        /// <summary>
        /// Video queries take a UserAtTime instead of a UserInTimeRange.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_video_frames_meta(IntPtr context, UserAtTime meta, VideoTrack track, VideoMetaCallback callback, IntPtr user_data);

        /// <summary>
        /// IntPtr form of the video meta query.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_video_frames_meta(IntPtr context, UserAtTime meta, VideoTrack track, IntPtr callback, IntPtr user_data);

        /// <summary>
        /// Delegate form of the video-frames query.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_video_frames(IntPtr context, UserAtTime meta, VideoTrack track, VideoDataCallback callback, IntPtr user_data);

        /// <summary>
        /// IntPtr form of the video-frames query.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_video_frames(IntPtr context, UserAtTime meta, VideoTrack track, IntPtr callback, IntPtr user_data);

        /// <summary>
        /// Delegate form of the single-frame video query.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_video_frame_single_only(IntPtr context, UserAtTime meta, VideoTrack track, VideoDataCallback callback, IntPtr user_data);

        /// <summary>
        /// IntPtr form of the single-frame video query.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_video_frame_single_only(IntPtr context, UserAtTime meta, VideoTrack track, IntPtr callback, IntPtr user_data);

        /// <summary>
        /// Takes a user id and track but no time.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_video_frame_init_packet(IntPtr context, ulong user_id, VideoTrack track, VideoDataCallback callback, IntPtr user_data);

        /// <summary>
        /// IntPtr form of the init-packet query.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_video_frame_init_packet(IntPtr context, ulong user_id, VideoTrack track, IntPtr callback, IntPtr user_data);


        // generic

        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_generic_descriptor(IntPtr context, string cls, string prop, InstanceID id, ulong user, out Descriptor descriptor);

        /// <summary>
        /// Both timestamps are passed by value, and the count is written through `out`.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_generic_count(IntPtr context, Descriptor descriptor, SystemTimestamp first_inclusive, SystemTimestamp last_inclusive, out uint count);

        /// <summary>
        /// The mutable slice and the raw `data` pointer are both supplied by the caller.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_generic_data(IntPtr context, Descriptor descriptor, SystemTimestamp first_inclusive, SystemTimestamp last_inclusive, SliceMutSystemTimestamp times, IntPtr data);

        // information

        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_reader_recording_information(IntPtr context, out RecordingInformation recording_information);



        // connector

        // world_connector_destroy

        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_connector_destroy(ref IntPtr context);


        // world_connector_from_*

        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_connector_from_file(ref IntPtr context, string uri);

        /// <summary>
        /// `sources` is an opaque handle passed by value, while the new connector comes back
        /// through `context`.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_connector_from_multiple_files(ref IntPtr context, IntPtr sources);

        /// <summary>
        /// Two strings are marshaled: the network uri and `mirror_copy`.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_connector_from_network(ref IntPtr context, string uri, string mirror_copy);


        // world_connector_

        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_connector_connection_state(IntPtr context, out ConnectionReadyState ready_state);

        /// <summary>
        /// Writes a Version through `out` and also returns an Error.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_connector_app_version(IntPtr context, out Version version);

        /// <summary>
        /// Writes a Version through `out` and returns an Error, like the app-version call.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_connector_stream_version(IntPtr context, out Version version);

        /// <summary>
        /// Returns only an Error code, with no output parameter.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error world_connector_check_compatible(IntPtr context);


        // multiple_files

        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error multiple_files_destroy(ref IntPtr context);

        /// <summary>
        /// Creates a new multiple-files handle through `context`.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error multiple_files_new(ref IntPtr context);

        /// <summary>
        /// Adds one source string to the handle passed by value.
        /// </summary>
        [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
        public static extern Error multiple_files_add_file(IntPtr context, string source);
    }
}
