/*
 * Records world data through a native writer whose output goes either to a URI or to a managed
 * DataCallback. Each write takes the user and time as a UserAtTime, except video frames, which
 * take a bare user_id. Each write hands one struct, or a slice of them, to the native side.
 * HandleIo and Flush act on the writer as a whole and take no data. Most writes come in threes: a
 * Slice form that checks the returned Error itself, plus array and NativeArray forms that forward
 * straight to Interop. Generic data first needs a Descriptor from GenericDescriptor.
 */
namespace Ocumen.Piglet
{
    using Tobii.XR.Common;

    using System;

    public class WorldWriter : IDisposable
    {
        /// <summary>
        /// uri goes unchanged to the native create call, which fills _context through the ref
        /// argument; on failure the blank instance is discarded and the exception thrown.
        /// </summary>
        public static WorldWriter FromUri(string uri) {
            var new_instance = new WorldWriter();

            Error error = Interop.world_writer_from_uri(ref new_instance._context, uri);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }

            return new_instance;
        }

        /// <summary>
        /// The writer keeps no managed reference to callback, so if the native side calls it after
        /// this method returns, the caller must keep the delegate reachable.
        /// </summary>
        public static WorldWriter FromCallback(DataCallback callback)
        {
            var new_instance = new WorldWriter();

            Error error = Interop.world_writer_from_callback(ref new_instance._context, callback);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }

            return new_instance;
        }

        /// <summary>
        /// A failed native destroy throws here too, so disposal can raise InteropException.
        /// </summary>
        public void Dispose()
        {
            Error error = Interop.world_writer_destroy(ref _context);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        /// <summary>
        /// HandleIo and Flush need nothing but the handle; both throw on any non-Success result.
        /// </summary>
        public void HandleIo()
        {
            Error error = Interop.world_writer_handle_io(_context);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        public void Flush()
        {
            Error error = Interop.world_writer_flush(_context);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        /// <summary>
        /// data goes by ref, so the native call sees the caller's own struct rather than a copy,
        /// and the caller must pass a variable rather than a temporary value.
        /// </summary>
        public void FrameNumber(UserAtTime user, ref FrameNumber data)
        {
            Error error = Interop.world_writer_frame_number(_context, user, ref data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        /// <summary>
        /// HeadsetPose and AdvancedGaze follow the same pattern: one UserAtTime and one struct
        /// passed by ref.
        /// </summary>
        public void HeadsetPose(UserAtTime user, ref HeadsetPose data)
        {
            Error error = Interop.world_writer_headset_pose(_context, user, ref data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        public void AdvancedGaze(UserAtTime user, ref AdvancedEyeTrackingData data)
        {
            Error error = Interop.world_writer_advanced_gaze(_context, user, ref data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        public void InstanceLifetime(UserAtTime user,
            SliceInstanceLifetime slice)
        {
            Error error = Interop.world_writer_instance_lifetime(_context,
                user,
                slice);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        /// <summary>
        /// The array overload leaves the error check to its Interop wrapper, which throws as the
        /// slice overload does.
        /// </summary>
        public void InstanceLifetime(UserAtTime user,
            InstanceLifetime[] slice)
        {
            Interop.world_writer_instance_lifetime(_context,
                user,
                slice);
        }

        /// <summary>
        /// The NativeArray overload also throws through its Interop wrapper; the array must stay
        /// allocated for the duration of the call.
        /// </summary>
        public void InstanceLifetime(UserAtTime user,
            Unity.Collections.NativeArray<InstanceLifetime> slice)
        {
            Interop.world_writer_instance_lifetime(_context,
                user,
                slice);
        }

        public void ObjectPoses(UserAtTime user,
            SliceObjectPose slice)
        {
            Error error = Interop.world_writer_object_poses(_context,
                user,
                slice);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        /// <summary>
        /// Array and NativeArray overloads in this class forward to Interop wrappers that throw on
        /// an error, as the Slice overloads do.
        /// </summary>
        public void ObjectPoses(UserAtTime user,
            ObjectPose[] slice)
        {
            Interop.world_writer_object_poses(_context,
                user,
                slice);
        }

        public void ObjectPoses(UserAtTime user,
            Unity.Collections.NativeArray<ObjectPose> slice)
        {
            Interop.world_writer_object_poses(_context,
                user,
                slice);
        }

        /// <summary>
        /// vertices and indices are separate slices, each a raw pointer plus a count.
        /// SliceVector3f32 and Slicei32 can be built from a pinned GCHandle, an IntPtr or a
        /// NativeArray, and the memory behind them must stay valid for the call.
        /// </summary>
        public void ObjectGeometry(UserAtTime user,
            ObjectGeometry the_object,
            SliceVector3f32 vertices,
            Slicei32 indices)
        {
            Error error = Interop.world_writer_object_geometry(_context,
                user,
                the_object,
                vertices,
                indices);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        /// <summary>
        /// Array form of the geometry write; its Interop wrapper throws on an error.
        /// </summary>
        public void ObjectGeometry(UserAtTime user,
            ObjectGeometry the_object,
            Vector3f32[] vertices,
            int[] indices)
        {
            Interop.world_writer_object_geometry(_context,
                user,
                the_object,
                vertices,
                indices);
        }

        /// <summary>
        /// Both NativeArrays are handed over without copying here, so disposing either before the
        /// call returns would leave the native side reading freed memory.
        /// </summary>
        public void ObjectGeometry(UserAtTime user,
            ObjectGeometry the_object,
            Unity.Collections.NativeArray<Vector3f32> vertices,
            Unity.Collections.NativeArray<int> indices)
        {
            Interop.world_writer_object_geometry(_context,
                user,
                the_object,
                vertices,
                indices);
        }

        /// <summary>
        /// ColliderGeometries, ColliderPoses and Gizmos3d each write a whole slice for one
        /// UserAtTime; an empty slice is forwarded like any other, and what it means is decided
        /// natively.
        /// </summary>
        public void ColliderGeometries(UserAtTime user,
            SliceColliderGeometry slice)
        {
            Error error = Interop.world_writer_collider_geometries(_context,
                user,
                slice);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        public void ColliderGeometries(UserAtTime user,
            ColliderGeometry[] slice)
        {
            Interop.world_writer_collider_geometries(_context,
                user,
                slice);
        }

        public void ColliderGeometries(UserAtTime user,
            Unity.Collections.NativeArray<ColliderGeometry> slice)
        {
            Interop.world_writer_collider_geometries(_context,
                user,
                slice);
        }

        public void ColliderPoses(UserAtTime user,
            SliceColliderPose slice)
        {
            Error error = Interop.world_writer_collider_poses(_context,
                user,
                slice);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        public void ColliderPoses(UserAtTime user,
            ColliderPose[] slice)
        {
            Interop.world_writer_collider_poses(_context,
                user,
                slice);
        }

        public void ColliderPoses(UserAtTime user,
            Unity.Collections.NativeArray<ColliderPose> slice)
        {
            Interop.world_writer_collider_poses(_context,
                user,
                slice);
        }

        public void Gizmos3d(UserAtTime user,
            SliceGizmo3D slice)
        {
            Error error = Interop.world_writer_gizmos_3d(_context,
                user,
                slice);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        public void Gizmos3d(UserAtTime user,
            Gizmo3D[] slice)
        {
            Interop.world_writer_gizmos_3d(_context,
                user,
                slice);
        }

        public void Gizmos3d(UserAtTime user,
            Unity.Collections.NativeArray<Gizmo3D> slice)
        {
            Interop.world_writer_gizmos_3d(_context,
                user,
                slice);
        }

        /// <summary>
        /// The ImageDescriptor and the pixel bytes are two separate arguments, and nothing here
        /// checks one against the other.
        /// </summary>
        public void Image(UserAtTime user,
            ref ImageDescriptor image,
            Sliceu8 data)
        {
            Error error = Interop.world_writer_image(_context,
                user,
                ref image,
                data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        public void Image(UserAtTime user,
            ref ImageDescriptor image,
            byte[] data)
        {
            Interop.world_writer_image(_context,
                user,
                ref image,
                data);
        }

        /// <summary>
        /// data must stay allocated until the call returns.
        /// </summary>
        public void Image(UserAtTime user,
            ref ImageDescriptor image,
            Unity.Collections.NativeArray<byte> data)
        {
            Interop.world_writer_image(_context,
                user,
                ref image,
                data);
        }

        /// <summary>
        /// Unlike the other writes there is no UserAtTime, only user_id; besides the bytes,
        /// frame_data is the only other per-frame input.
        /// </summary>
        public void VideoFrame(ulong user_id,
            ref VideoFrameDescriptor frame_data,
            Sliceu8 data)
        {
            Error error = Interop.world_writer_video_frame(_context,
                user_id,
                ref frame_data,
                data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        public void VideoFrame(ulong user_id,
            ref VideoFrameDescriptor frame_data,
            byte[] data)
        {
            Interop.world_writer_video_frame(_context,
                user_id,
                ref frame_data,
                data);
        }

        public void VideoFrame(ulong user_id,
            ref VideoFrameDescriptor frame_data,
            Unity.Collections.NativeArray<byte> data)
        {
            Interop.world_writer_video_frame(_context,
                user_id,
                ref frame_data,
                data);
        }

        /// <summary>
        /// request goes in by value and the resulting Descriptor comes back through out;
        /// GenericData needs that Descriptor.
        /// </summary>
        public void GenericDescriptor(DescriptorRequestFFI request,
            out Descriptor descriptor)
        {
            Error error = Interop.world_writer_generic_descriptor(_context,
                request,
                out descriptor);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        /// <summary>
        /// Nothing here checks the size of the memory at data against the number of entries in
        /// times, so the caller must lay out data to match the descriptor.
        /// </summary>
        public void GenericData(Descriptor descriptor,
            SliceSystemTimestamp times,
            IntPtr data)
        {
            Error error = Interop.world_writer_generic_data(_context,
                descriptor,
                times,
                data);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        public void GenericData(Descriptor descriptor,
            SystemTimestamp[] times,
            IntPtr data)
        {
            Interop.world_writer_generic_data(_context,
                descriptor,
                times,
                data);
        }

        /// <summary>
        /// times must stay allocated until the call returns.
        /// </summary>
        public void GenericData(Descriptor descriptor,
            Unity.Collections.NativeArray<SystemTimestamp> times,
            IntPtr data)
        {
            Interop.world_writer_generic_data(_context,
                descriptor,
                times,
                data);
        }

        /// <summary>
        /// Exposes the native handle while this writer keeps ownership; only Dispose passes it to
        /// the destroy call.
        /// </summary>
        public IntPtr Context
        {
            get
            {
                return _context;
            }
        }

        /// <summary>
        /// Private, so instances come only from FromUri or FromCallback.
        /// </summary>
        private WorldWriter() { }

        /// <summary>
        /// Zero until a factory's native create call writes the handle.
        /// </summary>
        private IntPtr _context = IntPtr.Zero;
    }
}
