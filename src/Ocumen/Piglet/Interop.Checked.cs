/*
 * Wraps every fallible native call of Interop in a method that throws InteropException<Error> on
 * any result other than Error.Success, so callers get exceptions instead of checking codes. The
 * static constructor runs before any member of Interop is first used and compares the library's
 * API hash against the one these bindings were built with. Handles are created through `ref
 * IntPtr` calls, used by value in the read, write and query calls, and released through the
 * matching destroy call. Overloads that take managed arrays pin them with `fixed` for the length
 * of the native call. NativeArray overloads hand the storage straight to the slice descriptors.
 */
using Tobii.XR.Common;
using System;
using Unity.Collections;
using UnityEngine;
using System.Security.Permissions;

namespace Ocumen.Piglet
{
    public static partial class Interop
    {
        /// <summary>
        /// Runs once per AppDomain, before the first use of any Interop member, including the
        /// extern methods. If it throws, the runtime wraps the exception in a
        /// TypeInitializationException, and every later use of Interop fails the same way. A
        /// DllNotFoundException from a missing native library surfaces here first.
        /// </summary>
        static Interop()
        {
            // Calling an extern of this same class from its own static constructor does not
            // re-enter the constructor, because the type is already being initialized.
            ulong hash = api_guard();
            // This value must match the native library the program loads. When the library's
            // exported API changes, this constant and the bindings change together.
            ulong expected = 4492893810624299415;
            // Any mismatch stops all use of the bindings, because calling into a library with a
            // different layout could corrupt memory rather than fail cleanly.
            if (hash != expected)
            {
                throw new Exception($"API reports hash {hash} which differs from hash in bindings ({expected}). You probably forgot to update / copy either the bindings or the library.");
            }
        }

        /// <summary>
        /// Releases a writer handle. `context` is passed by reference so the native side can write
        /// back to the caller's variable.
        /// </summary>
        public static void world_writer_destroy_checked(ref IntPtr context)
        {
            var error = world_writer_destroy(ref context);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        /// <summary>
        /// Creates a writer for the given uri. The new handle is stored through `context`, which
        /// the caller later passes by value to the other world_writer_* methods.
        /// </summary>
        public static void world_writer_from_uri_checked(ref IntPtr context, string uri)
        {
            var error = world_writer_from_uri(ref context, uri);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        /// <summary>
        /// Creates a writer that sends its output to `callback`. The marshaled delegate stays alive
        /// only for this call. If the native side calls it later, the caller must keep its own
        /// reference to the delegate so the garbage collector does not reclaim it.
        /// </summary>
        public static void world_writer_from_callback_checked(ref IntPtr context, DataCallback callback)
        {
            var error = world_writer_from_callback(ref context, callback);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }
        
        /// <summary>
        /// Forwards to world_writer_handle_io with the writer handle. It throws on any result other
        /// than Error.Success, like every wrapper here.
        /// </summary>
        public static void world_writer_handle_io_checked(IntPtr context)
        {
            var error = world_writer_handle_io(context);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        /// <summary>
        /// Forwards to world_writer_flush and throws InteropException&lt;Error&gt; carrying the
        /// returned code when that code is not Error.Success.
        /// </summary>
        public static void world_writer_flush_checked(IntPtr context)
        {
            var error = world_writer_flush(context);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }


        /// <summary>
        /// Passes `data` by reference, so the struct is not copied at the call boundary. The
        /// UserAtTime value is passed by value.
        /// </summary>
        public static void world_writer_frame_number_checked(IntPtr context, UserAtTime user, ref FrameNumber data)
        {
            var error = world_writer_frame_number(context, user, ref data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }
        
        /// <summary>
        /// Same shape as the frame-number wrapper, but for a HeadsetPose record. `user` is copied
        /// and `data` is passed by reference.
        /// </summary>
        public static void world_writer_headset_pose_checked(IntPtr context, UserAtTime user, ref HeadsetPose data)
        {
            var error = world_writer_headset_pose(context, user, ref data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }
        
        /// <summary>
        /// Passes an AdvancedEyeTrackingData struct by reference, so large records are not copied
        /// by value at the call.
        /// </summary>
        public static void world_writer_advanced_gaze_checked(IntPtr context, UserAtTime user, ref AdvancedEyeTrackingData data)
        {
            var error = world_writer_advanced_gaze(context, user, ref data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }
        
        /// <summary>
        /// Has no `_checked` suffix and shares its name with the extern. Overload resolution picks
        /// this wrapper for an InstanceLifetime[] and the extern for a SliceInstanceLifetime.
        /// </summary>
        public static void world_writer_instance_lifetime(IntPtr context, UserAtTime user, InstanceLifetime[] slice)
        {
            unsafe
            {
                // Pinning stops the garbage collector from moving the array while native code
                // reads it. The pin ends when this block exits, after the native call has
                // returned. For an empty array `ptr` is null, and for a null array the `Length`
                // read below throws a NullReferenceException before any native call.
                fixed (InstanceLifetime* ptr = slice)
                {
                    // The length is an element count, not a byte count. For example, three
                    // lifetimes give a descriptor of (ptr, 3). The cast to UInt64 cannot overflow,
                    // because an array Length is never negative.
                    var slice_desc = new SliceInstanceLifetime(new IntPtr(ptr), (UInt64)slice.Length);
                    var error = world_writer_instance_lifetime(context, user, slice_desc);
                    if (error != Error.Success)
                    {
                        throw new InteropException<Error>(error);
                    }
                }
            }
        }
        /// <summary>
        /// NativeArray storage lives outside the managed heap and is not moved by the collector, so
        /// this overload needs no `fixed` block. The slice type builds the descriptor from the
        /// NativeArray directly.
        /// </summary>
        public static void world_writer_instance_lifetime(IntPtr context, UserAtTime user, NativeArray<InstanceLifetime> slice)
        {
            // The array must remain allocated, not disposed, until the native call below returns.
            var slice_desc = new SliceInstanceLifetime(slice);
            var error = world_writer_instance_lifetime(context, user, slice_desc);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }


        /// <summary>
        /// The managed-array form of the object-pose write. It pins the array, wraps it as a
        /// SliceObjectPose of `slice.Length` elements and throws on a non-success Error.
        /// </summary>
        public static void world_writer_object_poses(IntPtr context, UserAtTime user, ObjectPose[] slice)
        {
            unsafe
            {
                fixed (ObjectPose* ptr = slice)
                {
                    var slice_desc = new SliceObjectPose(new IntPtr(ptr), (UInt64)slice.Length);
                    var error = world_writer_object_poses(context, user, slice_desc);
                    if (error != Error.Success)
                    {
                        throw new InteropException<Error>(error);
                    }
                }
            }
        }
        /// <summary>
        /// NativeArray form of the object-pose write. The descriptor comes from SliceObjectPose's
        /// NativeArray constructor, and no pinning is needed.
        /// </summary>
        public static void world_writer_object_poses(IntPtr context, UserAtTime user, NativeArray<ObjectPose> slice)
        {
            var slice_desc = new SliceObjectPose(slice);
            var error = world_writer_object_poses(context, user, slice_desc);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }


        /// <summary>
        /// Sends a mesh as two parallel pieces: vertex positions and an int index list. The shown
        /// code checks neither their lengths nor their contents against each other.
        /// </summary>
        public static void world_writer_object_geometry(IntPtr context, UserAtTime user, ObjectGeometry the_object, Vector3f32[] vertices, int[] indices)
        {
            unsafe
            {
                // Both arrays are pinned together and stay fixed for the whole native call. If
                // either array is null, its Length read throws before the call. An empty array
                // yields a null pointer with length 0.
                fixed (Vector3f32* vertices_ptr = vertices)
                fixed (int* indices_ptr = indices)
                {
                    // Each descriptor carries its own element count. For example, 4 vertices and 6
                    // indices give (vptr, 4) and (iptr, 6).
                    var vertices_slice_desc = new SliceVector3f32(new IntPtr(vertices_ptr), (UInt64)vertices.Length);
                    var indices_slice_desc = new Slicei32(new IntPtr(indices_ptr), (UInt64)indices.Length);
                    var error = world_writer_object_geometry(context, user, the_object, vertices_slice_desc, indices_slice_desc);
                    if (error != Error.Success)
                    {
                        throw new InteropException<Error>(error);
                    }
                }
            }
        }
        /// <summary>
        /// NativeArray form of the geometry write. Both arrays must still be allocated when the
        /// native call runs. No pinning is done because their storage is unmanaged.
        /// </summary>
        public static void world_writer_object_geometry(IntPtr context, UserAtTime user, ObjectGeometry the_object, NativeArray<Vector3f32> vertices, NativeArray<int> indices)
        {
            var vertices_slice_desc = new SliceVector3f32(vertices);
            var indices_slice_desc = new Slicei32(indices);
            var error = world_writer_object_geometry(context, user, the_object, vertices_slice_desc, indices_slice_desc);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }


        /// <summary>
        /// Pins the ColliderGeometry array and passes it to native code as a pointer-and-count
        /// slice. It throws on any Error other than Success.
        /// </summary>
        public static void world_writer_collider_geometries(IntPtr context, UserAtTime user, ColliderGeometry[] slice)
        {
            unsafe
            {
                fixed (ColliderGeometry* ptr = slice)
                {
                    var slice_desc = new SliceColliderGeometry(new IntPtr(ptr), (UInt64)slice.Length);
                    var error = world_writer_collider_geometries(context, user, slice_desc);
                    if (error != Error.Success)
                    {
                        throw new InteropException<Error>(error);
                    }
                }
            }
        }
        /// <summary>
        /// NativeArray overload of the collider-geometry write. The SliceColliderGeometry is built
        /// directly from the NativeArray.
        /// </summary>
        public static void world_writer_collider_geometries(IntPtr context, UserAtTime user, NativeArray<ColliderGeometry> slice)
        {
            var slice_desc = new SliceColliderGeometry(slice);
            var error = world_writer_collider_geometries(context, user, slice_desc);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        
        /// <summary>
        /// Pins the ColliderPose array for the native call. An empty array is sent as a null
        /// pointer with count 0.
        /// </summary>
        public static void world_writer_collider_poses(IntPtr context, UserAtTime user, ColliderPose[] slice)
        {
            unsafe
            {
                fixed (ColliderPose* ptr = slice)
                {
                    var slice_desc = new SliceColliderPose(new IntPtr(ptr), (UInt64)slice.Length);
                    var error = world_writer_collider_poses(context, user, slice_desc);
                    if (error != Error.Success)
                    {
                        throw new InteropException<Error>(error);
                    }
                }
            }
        }
        /// <summary>
        /// NativeArray overload of the collider-pose write. It follows the same pattern as the
        /// other NativeArray wrappers.
        /// </summary>
        public static void world_writer_collider_poses(IntPtr context, UserAtTime user, NativeArray<ColliderPose> slice)
        {
            var slice_desc = new SliceColliderPose(slice);
            var error = world_writer_collider_poses(context, user, slice_desc);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }


        /// <summary>
        /// Pins the Gizmo3D array and passes its element count, not its byte size, to
        /// world_writer_gizmos_3d.
        /// </summary>
        public static void world_writer_gizmos_3d(IntPtr context, UserAtTime user, Gizmo3D[] slice)
        {
            unsafe
            {
                fixed (Gizmo3D* ptr = slice)
                {
                    var slice_desc = new SliceGizmo3D(new IntPtr(ptr), (UInt64)slice.Length);
                    var error = world_writer_gizmos_3d(context, user, slice_desc);
                    if (error != Error.Success)
                    {
                        throw new InteropException<Error>(error);
                    }
                }
            }
        }
        /// <summary>
        /// NativeArray overload of the gizmo write, with no pinning needed.
        /// </summary>
        public static void world_writer_gizmos_3d(IntPtr context, UserAtTime user, NativeArray<Gizmo3D> slice)
        {
            var slice_desc = new SliceGizmo3D(slice);
            var error = world_writer_gizmos_3d(context, user, slice_desc);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }


        /// <summary>
        /// `image` describes the raw bytes in `data` and is passed by reference. The byte array is
        /// pinned so native code can read it in place without a managed copy.
        /// </summary>
        public static void world_writer_image(IntPtr context, UserAtTime user, ref ImageDescriptor image, byte[] data)
        {
            unsafe
            {
                fixed (byte* data_ptr = data)
                {
                    // The count equals the byte length here, because the element type is a single
                    // byte. For example, a 640×480 RGBA buffer of 1,228,800 bytes gives (ptr,
                    // 1228800).
                    var data_slice_desc = new Sliceu8(new IntPtr(data_ptr), (UInt64)data.Length);
                    var error = world_writer_image(context, user, ref image, data_slice_desc);
                    if (error != Error.Success)
                    {
                        throw new InteropException<Error>(error);
                    }
                }
            }
        }
        /// <summary>
        /// NativeArray&lt;byte&gt; overload of the image write. It is useful when the pixels
        /// already live in unmanaged memory.
        /// </summary>
        public static void world_writer_image(IntPtr context, UserAtTime user, ref ImageDescriptor image, NativeArray<byte> data)
        {
            var data_slice_desc = new Sliceu8(data);
            var error = world_writer_image(context, user, ref image, data_slice_desc);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }


        /// <summary>
        /// Unlike the other writes, this one takes a plain UInt64 user id instead of a UserAtTime.
        /// Any timing is therefore carried in `frame_data`, which is passed by reference.
        /// </summary>
        public static void world_writer_video_frame(IntPtr context, UInt64 user_id, ref VideoFrameDescriptor frame_data, byte[] data)
        {
            unsafe
            {
                fixed (byte* data_ptr = data)
                {
                    var data_slice_desc = new Sliceu8(new IntPtr(data_ptr), (UInt64)data.Length);
                    var error = world_writer_video_frame(context, user_id, ref frame_data, data_slice_desc);
                    if (error != Error.Success)
                    {
                        throw new InteropException<Error>(error);
                    }
                }
            }
        }
        /// <summary>
        /// NativeArray&lt;byte&gt; overload of the video-frame write. The frame bytes are wrapped
        /// in a Sliceu8 without pinning.
        /// </summary>
        public static void world_writer_video_frame(IntPtr context, UInt64 user_id, ref VideoFrameDescriptor frame_data, NativeArray<byte> data)
        {
            var data_slice_desc = new Sliceu8(data);
            var error = world_writer_video_frame(context, user_id, ref frame_data, data_slice_desc);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }


        /// <summary>
        /// Asks the writer for a Descriptor matching `request`. The `out` parameter is assigned by
        /// the native call even when it then reports an error, so check for the exception before
        /// using it.
        /// </summary>
        public static void world_writer_generic_descriptor_checked(IntPtr context, DescriptorRequestFFI request, out Descriptor descriptor)
        {
            var error = world_writer_generic_descriptor(context, request, out descriptor);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        /// <summary>
        /// `times` is pinned and sent as a slice, but `data` is passed as a raw IntPtr. This
        /// wrapper neither pins nor checks `data`, so that memory must stay valid and unmoved until
        /// the call returns.
        /// </summary>
        public static void world_writer_generic_data(IntPtr context, Descriptor descriptor, SystemTimestamp[] times, IntPtr data)
        {
            unsafe
            {
                fixed (SystemTimestamp* ptr = times)
                {
                    // Each entry in `times` is one timestamp. Three timestamps give a slice of
                    // length 3, and the shown code does not check how much data `data` points at.
                    var times_slice = new SliceSystemTimestamp(new IntPtr(ptr), (UInt64)times.Length);
                    var error = world_writer_generic_data(context, descriptor, times_slice, data);
                    if (error != Error.Success)
                    {
                        throw new InteropException<Error>(error);
                    }
                }
            }
        }
        /// <summary>
        /// NativeArray overload of the generic write. `data` keeps the same raw-pointer rules as
        /// the array overload.
        /// </summary>
        public static void world_writer_generic_data(IntPtr context, Descriptor descriptor, NativeArray<SystemTimestamp> times, IntPtr data)
        {
            var times_slice = new SliceSystemTimestamp(times);
            var error = world_writer_generic_data(context, descriptor, times_slice, data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        
        /// <summary>
        /// Releases a reader handle. `context` is passed by reference so the native side can write
        /// back to the caller's variable.
        /// </summary>
        public static void world_reader_destroy_checked(ref IntPtr context)
        {
            var error = world_reader_destroy(ref context);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        /// <summary>
        /// Builds a reader from an existing connector handle. The connector comes from one of the
        /// world_connector_from_* wrappers below, and the new reader handle is written to
        /// `context`.
        /// </summary>
        public static void world_reader_from_connector_checked(ref IntPtr context, IntPtr connector)
        {
            var error = world_reader_from_connector(ref context, connector);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }


        /// <summary>
        /// Forwards the reader handle to world_reader_read_incremental. Its queries below take the
        /// same handle.
        /// </summary>
        public static void world_reader_read_incremental_checked(IntPtr context)
        {
            var error = world_reader_read_incremental(context);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }
        /// <summary>
        /// Reads through `callback` for the given user. The delegate is marshaled only for this
        /// call, and `user_data` is handed to the native function unchanged.
        /// </summary>
        public static void world_reader_tracked_data_checked(IntPtr context, TrackedDataCallback callback, ulong user, IntPtr user_data)
        {
            var error = world_reader_tracked_data(context, callback, user, user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }
        /// <summary>
        /// Same shape as the tracked-data query, but takes a TrackedWellKnownsTypedCallback. It
        /// throws on any non-success Error.
        /// </summary>
        public static void world_reader_tracked_well_knowns_checked(IntPtr context, TrackedWellKnownsTypedCallback callback, ulong user, IntPtr user_data)
        {
            var error = world_reader_tracked_well_knowns(context, callback, user, user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }
        /// <summary>
        /// Takes a Descriptor, for example one from world_reader_generic_descriptor_checked. Unlike
        /// most queries, this one has the user before the callback in its parameter list.
        /// </summary>
        public static void world_reader_tracked_well_knowns_info_checked(IntPtr context, Descriptor descriptor, ulong user, TrackedWellKnownsInfoCallback callback, IntPtr user_data)
        {
            var error = world_reader_tracked_well_knowns_info(context, descriptor, user, callback, user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }


        /// <summary>
        /// Lists users through `callback`. `user_data` is an opaque pointer passed to the native
        /// call as is.
        /// </summary>
        public static void world_reader_list_users_checked(IntPtr context, UsersCallback callback, IntPtr user_data)
        {
            var error = world_reader_list_users(context, callback, user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }
        
        /// <summary>
        /// Each latest_*_for wrapper takes a UserInTimeRange plus a typed callback and throws on
        /// non-success. This one is for object geometries.
        /// </summary>
        public static void world_reader_latest_object_geometries_for_checked(IntPtr context, UserInTimeRange meta, ObjectGeometriesCallback callback, IntPtr user_data)
        {
            var error = world_reader_latest_object_geometries_for(context, meta, callback, user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }
        
        /// <summary>
        /// Instance-lifetime variant of the latest_*_for pattern. The callback delegate must stay
        /// referenced by the caller if it outlives the call.
        /// </summary>
        public static void world_reader_latest_instance_lifetime_for_checked(IntPtr context, UserInTimeRange meta, InstanceLifetimeCallback callback, IntPtr user_data)
        {
            var error = world_reader_latest_instance_lifetime_for(context, meta, callback, user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }
        
        /// <summary>
        /// Object-pose variant of the latest_*_for pattern.
        /// </summary>
        public static void world_reader_latest_object_poses_for_checked(IntPtr context, UserInTimeRange meta, ObjectPosesCallback callback, IntPtr user_data)
        {
            var error = world_reader_latest_object_poses_for(context, meta, callback, user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }
        
        /// <summary>
        /// Frame-number variant of the latest_*_for pattern.
        /// </summary>
        public static void world_reader_latest_frame_numbers_for_checked(IntPtr context, UserInTimeRange meta, FrameNumbersCallback callback, IntPtr user_data)
        {
            var error = world_reader_latest_frame_numbers_for(context, meta, callback, user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }
        
        /// <summary>
        /// Headset-pose variant of the latest_*_for pattern.
        /// </summary>
        public static void world_reader_latest_headset_poses_for_checked(IntPtr context, UserInTimeRange meta, HeadsetPosesCallback callback, IntPtr user_data)
        {
            var error = world_reader_latest_headset_poses_for(context, meta, callback, user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }
        
        /// <summary>
        /// Advanced-gaze variant of the latest_*_for pattern.
        /// </summary>
        public static void world_reader_latest_advanced_gaze_for_checked(IntPtr context, UserInTimeRange meta, AdvancedGazeCallback callback, IntPtr user_data)
        {
            var error = world_reader_latest_advanced_gaze_for(context, meta, callback, user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }
        
        /// <summary>
        /// Collider-geometry variant of the latest_*_for pattern.
        /// </summary>
        public static void world_reader_latest_collider_geometries_for_checked(IntPtr context, UserInTimeRange meta, ColliderGeometriesCallback callback, IntPtr user_data)
        {
            var error = world_reader_latest_collider_geometries_for(context, meta, callback, user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }
        
        /// <summary>
        /// Collider-pose variant of the latest_*_for pattern.
        /// </summary>
        public static void world_reader_latest_collider_poses_for_checked(IntPtr context, UserInTimeRange meta, ColliderPosesCallback callback, IntPtr user_data)
        {
            var error = world_reader_latest_collider_poses_for(context, meta, callback, user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }
        
        /// <summary>
        /// Gizmo variant of the latest_*_for pattern.
        /// </summary>
        public static void world_reader_latest_gizmos_3d_for_checked(IntPtr context, UserInTimeRange meta, Gizmo3DCallback callback, IntPtr user_data)
        {
            var error = world_reader_latest_gizmos_3d_for(context, meta, callback, user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }
        
        /// <summary>
        /// Selects the image source with a single byte `track`, unlike the video queries, which use
        /// VideoTrack.
        /// </summary>
        public static void world_reader_image_checked(IntPtr context, UserInTimeRange meta, byte track, ImageCallback callback, IntPtr user_data)
        {
            var error = world_reader_image(context, meta, track, callback, user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }
        
        /// <summary>
        /// Video queries take a UserAtTime rather than a UserInTimeRange, plus a VideoTrack. This
        /// one uses a VideoMetaCallback instead of VideoDataCallback.
        /// </summary>
        public static void world_reader_video_frames_meta_checked(IntPtr context, UserAtTime meta, VideoTrack track, VideoMetaCallback callback, IntPtr user_data)
        {
            var error = world_reader_video_frames_meta(context, meta, track, callback, user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }
        
        /// <summary>
        /// Same arguments as the meta query, but delivers through a VideoDataCallback.
        /// </summary>
        public static void world_reader_video_frames_checked(IntPtr context, UserAtTime meta, VideoTrack track, VideoDataCallback callback, IntPtr user_data)
        {
            var error = world_reader_video_frames(context, meta, track, callback, user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }
        
        /// <summary>
        /// Uses the same argument list and callback type as world_reader_video_frames_checked but
        /// calls a different native entry point.
        /// </summary>
        public static void world_reader_video_frame_single_only_checked(IntPtr context, UserAtTime meta, VideoTrack track, VideoDataCallback callback, IntPtr user_data)
        {
            var error = world_reader_video_frame_single_only(context, meta, track, callback, user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        /// <summary>
        /// Takes a raw user id and track with no time, because it calls the init-packet entry point
        /// rather than a time-based one.
        /// </summary>
        public static void world_reader_video_frame_init_packet_checked(IntPtr context, UInt64 user_id, VideoTrack track, VideoDataCallback callback, IntPtr user_data)
        {
            var error = world_reader_video_frame_init_packet(context, user_id, track, callback, user_data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }
        
        /// <summary>
        /// `cls` and `prop` are marshaled as strings. `descriptor` is assigned through `out` and is
        /// usable only when no exception is thrown.
        /// </summary>
        public static void world_reader_generic_descriptor_checked(IntPtr context, string cls, string prop, InstanceID id, UInt64 user, out Descriptor descriptor)
        {
            var error = world_reader_generic_descriptor(context, cls, prop, id, user, out descriptor);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        /// <summary>
        /// Both bounds are inclusive, per the parameter names. `count` is an out uint filled by the
        /// native call.
        /// </summary>
        public static void world_reader_generic_count_checked(IntPtr context, Descriptor descriptor, SystemTimestamp first_inclusive, SystemTimestamp last_inclusive, out uint count)
        {
            var error = world_reader_generic_count(context, descriptor, first_inclusive, last_inclusive, out count);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        /// <summary>
        /// `times` is wrapped as a SliceMutSystemTimestamp, whereas the writer side uses
        /// SliceSystemTimestamp. `data`, as in the writer, is a raw pointer the wrapper does not
        /// pin.
        /// </summary>
        public static void world_reader_generic_data(IntPtr context, Descriptor descriptor, SystemTimestamp first_inclusive, SystemTimestamp last_inclusive, SystemTimestamp[] times, IntPtr data)
        {
            unsafe
            {
                fixed (SystemTimestamp* ptr = times)
                {
                    // The slice length is the full array length. A 10-element array gives (ptr,
                    // 10) whatever the number of entries in the requested range. An empty array
                    // yields a null pointer with 0.
                    var times_slice = new SliceMutSystemTimestamp(new IntPtr(ptr), (ulong)times.Length);
                    var error = world_reader_generic_data(context, descriptor, first_inclusive, last_inclusive, times_slice, data);
                    if (error != Error.Success)
                    {
                        throw new InteropException<Error>(error);
                    }
                }
            }
        }
        /// <summary>
        /// NativeArray overload of the generic read. The NativeArray must stay allocated until the
        /// call returns.
        /// </summary>
        public static void world_reader_generic_data(IntPtr context, Descriptor descriptor, SystemTimestamp first_inclusive, SystemTimestamp last_inclusive, NativeArray<SystemTimestamp> times, IntPtr data)
        {
            var times_slice = new SliceMutSystemTimestamp(times);
            var error = world_reader_generic_data(context, descriptor, first_inclusive, last_inclusive, times_slice, data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }
        
        /// <summary>
        /// Fills `recording_information` through `out`, and throws instead of returning when the
        /// Error is not Success.
        /// </summary>
        public static void world_reader_recording_information_checked(IntPtr context, out RecordingInformation recording_information)
        {
            var error = world_reader_recording_information(context, out recording_information);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }
        
        
        /// <summary>
        /// Releases a connector handle. `context` is passed by reference so the native side can
        /// write back to the caller's variable.
        /// </summary>
        public static void world_connector_destroy_checked(ref IntPtr context)
        {
            var error = world_connector_destroy(ref context);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        /// <summary>
        /// Opens a connector on a file path or uri. The handle written into `context` is what
        /// world_reader_from_connector_checked expects as its connector.
        /// </summary>
        public static void world_connector_from_file_checked(ref IntPtr context, string uri)
        {
            var error = world_connector_from_file(ref context, uri);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        /// <summary>
        /// `sources` is a native handle. multiple_files_new_checked and
        /// multiple_files_add_file_checked below produce handles of this kind.
        /// </summary>
        public static void world_connector_from_multiple_files_checked(ref IntPtr context, IntPtr sources)
        {
            var error = world_connector_from_multiple_files(ref context, sources);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        /// <summary>
        /// Takes two strings, `uri` and `mirror_copy`. Both are marshaled by the default string
        /// rules, since no CharSet is given.
        /// </summary>
        public static void world_connector_from_network_checked(ref IntPtr context, string uri, string mirror_copy)
        {
            var error = world_connector_from_network(ref context, uri, mirror_copy);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }
        
        
        /// <summary>
        /// Reports the connection state through `out`. It throws rather than yielding a state when
        /// the call fails.
        /// </summary>
        public static void world_connector_connection_state_checked(IntPtr context, out ConnectionReadyState ready_state)
        {
            var error = world_connector_connection_state(context, out ready_state);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        /// <summary>
        /// `Version` here is the bindings' own type from the native API, returned through `out`.
        /// </summary>
        public static void world_connector_app_version_checked(IntPtr context, out Version version)
        {
            var error = world_connector_app_version(context, out version);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        /// <summary>
        /// Like the app-version query, but calls world_connector_stream_version.
        /// </summary>
        public static void world_connector_stream_version_checked(IntPtr context, out Version version)
        {
            var error = world_connector_stream_version(context, out version);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        /// <summary>
        /// Has no output. Success means no exception, and any other Error comes back as
        /// InteropException&lt;Error&gt;.
        /// </summary>
        public static void world_connector_check_compatible_checked(IntPtr context)
        {
            var error = world_connector_check_compatible(context);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }


        /// <summary>
        /// Releases a multiple-files handle. `context` is passed by reference so the native side
        /// can write back to the caller's variable.
        /// </summary>
        public static void multiple_files_destroy_checked(ref IntPtr context)
        {
            var error = multiple_files_destroy(ref context);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        /// <summary>
        /// Creates an empty multiple-files handle and writes it through `context`.
        /// </summary>
        public static void multiple_files_new_checked(ref IntPtr context)
        {
            var error = multiple_files_new(ref context);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }
        
        /// <summary>
        /// Adds one source string to an existing multiple-files handle. It can be called repeatedly
        /// on the same handle.
        /// </summary>
        public static void multiple_files_add_file_checked(IntPtr context, string source)
        {
            var error = multiple_files_add_file(context, source);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }
    }
}
