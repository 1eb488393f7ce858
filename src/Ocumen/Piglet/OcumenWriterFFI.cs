/*
 * Declares the managed side of a native writer interface: enums, structs and delegate types. Each
 * enum's numeric values are part of the binary contract. Each struct uses default sequential
 * layout, so its field order and types fix the marshalled memory layout. The cdecl delegate types
 * let native code call back with one record, or with slices, options and matrices from the shared
 * SDK namespace. Inside this namespace, Version and LogCallback resolve to the local declarations,
 * not to the same-named types imported from Tobii.XR.Common.
 */
using System;
using System.Runtime.InteropServices;
using Tobii.XR.Common;

namespace Ocumen.Piglet
{
    /// <summary>
    /// Renumbering or reordering members changes what the native side reads, because only the
    /// numeric value crosses the boundary.
    /// </summary>
    public enum ConnectionReadyState
    {
        NotReady = 0,
        HeadersReady = 1
    }

    /// <summary>
    /// Under sequential layout, the three bytes are followed by padding before the 8-byte build
    /// field, so the offsets depend on this field order.
    /// </summary>
    [Serializable]
    public struct Version
    {
        public byte major;
        public byte minor;
        public byte patch;
        public long build;
    }

    public enum TrackedData
    {
        HeadPose = 0,
        FrameNumbers = 1,
        AdvancedGaze = 2,
        Objects = 3,
        Colliders = 4,
        Images = 5,
        Gizmos = 6,
        Video = 7
    }

    /// <summary>
    /// The fields are private, so managed code can only copy these eight bytes (2+1+1+4) and hand
    /// them back; their declared order sets the layout.
    /// </summary>
    [Serializable]
    public struct Descriptor
    {
        ushort size_of;
        byte _unused1;
        byte _unused2;
        uint id;
    }

    [Serializable]
    public struct WellKnownTypedTrack
    {
        public Descriptor descriptor;
        public WellKnownType track_type;
    }

    public enum WellKnownType
    {
        Unknown = 0,
        F32 = 1
    }

    /// <summary>
    /// cls and prop are marshalled as null-terminated ANSI character pointers rather than as
    /// managed strings.
    /// </summary>
    [Serializable]
    public struct DescriptorRequestFFI
    {
        [MarshalAs(UnmanagedType.LPStr)] public string cls;
        [MarshalAs(UnmanagedType.LPStr)] public string prop;

        public ulong entity_id;
        public ulong user;
        public ushort len;
        public WellKnownType well_known_type;
    }

    [Serializable]
    public struct RecordingInformation
    {
        public SystemDuration duration;
        public SystemTimestamp first;
        public SystemTimestamp last;
    }

    [Serializable]
    public struct UserAtTime
    {
        public ulong user_id;
        public SystemTimestamp time;
    }

    [Serializable]
    public struct UserInTimeRange
    {
        public ulong user_id;
        public SystemTimestamp first_inclusive;
        public SystemTimestamp last_inclusive;
    }

    [Serializable]
    public struct ImageData
    {
        public ImageDescriptor descriptor;
        public Sliceu8 data;
    }

    [Serializable]
    public struct ImageDescriptor
    {
        public byte track;
        public ImageFormat format;
        public FrameDimension dimensions;
        public uint image_data_length;
    }

    public enum ImageFormat
    {
        Unknown = 0,
        RawMonochromeU8 = 1
    }

    [Serializable]
    public struct FrameDimension
    {
        public uint width;
        public uint height;
    }

    public enum VideoFormat
    {
        Unknown = 0,
        CommonVideoH264v1 = 1
    }

    public enum VideoTrack
    {
        Unknown = 0,
        RenderedGame = 1
    }

    [Serializable]
    public struct VideoFrameDescriptor
    {
        public VideoTrack track;
        public VideoFormat format;
        public FrameDimension dimensions;
        public FrameMeta common_meta;
    }

    [Serializable]
    public struct ColorRGB
    {
        public byte r;
        public byte g;
        public byte b;
    }

    [Serializable]
    public struct ObjectGeometry
    {
        public InstanceID object_id;
    }

    [Serializable]
    public struct ObjectGeometryData
    {
        public SliceVector3f32 vertices;
        public Slicei32 indices;
    }

    [Serializable]
    public struct Gizmo3D
    {
        public InstanceID gizmo_id;
        public SimpleGeometry simple_geometry;
        public EntityFrameTransform frame_transform;
        public ColorRGB color;
    }

    [Serializable]
    public struct SimpleGeometry
    {
        public SimpleShape shape;
        public Point3f32 points0;
        public Point3f32 points1;
        public Point3f32 points2;
    }

    /// <summary>
    /// No member has the value 4, so a native value of 4 would arrive as an unnamed SimpleShape.
    /// </summary>
    public enum SimpleShape
    {
        Point = 1,
        Line = 2,
        Triangle = 3,
        AABB = 5,
        Sphere = 6
    }

    [Serializable]
    public struct AdvancedPerEyeData
    {
        public GazeRayf32 gaze_ray;
        public Bool is_blinking;
        public Optionf32 pupil_diameter;
        public OptionVector2f32 position_guide;
    }

    /// <summary>
    /// The five 4x4 matrices sit back to back in marshalled order: camera-to-world first, then view
    /// and projection for the left eye and then the right eye.
    /// </summary>
    [Serializable]
    public struct HeadsetPose
    {
        public Matrix4f32 camera_to_world_matrix;
        public Matrix4f32 left_eye_view_matrix;
        public Matrix4f32 left_eye_projection_matrix;
        public Matrix4f32 right_eye_view_matrix;
        public Matrix4f32 right_eye_projection_matrix;
    }

    [Serializable]
    public struct EntityFrameTransform
    {
        public Matrix4f32 local_to_world_matrix;
    }

    /// <summary>
    /// The duration is a single private long, so managed code can pass it on but cannot read it
    /// directly.
    /// </summary>
    [Serializable]
    public struct SystemDuration
    {
        long x0;
    }

    /// <summary>
    /// Each delegate is cdecl so that a managed instance can be marshalled to a native function
    /// pointer. The instance must stay referenced for as long as native code may call it, or the
    /// garbage collector can reclaim it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void LogCallback(LogMessage x0);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DataCallback(Sliceu8 x0);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void TrackedDataCallback(SliceTrackedData x0, IntPtr x1);

    /// <summary>
    /// Both string arguments are converted from native char pointers into managed strings before
    /// the delegate body runs.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void TrackedWellKnownsInfoCallback(string x0, string x1, ulong x2, ulong x3, IntPtr x4);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void TrackedWellKnownsTypedCallback(SliceWellKnownTypedTrack x0, IntPtr x1);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void UsersCallback(Sliceu64 x0, IntPtr x1);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void InstanceLifetimeCallback(SliceInstanceLifetime x0, IntPtr x1);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void FrameNumbersCallback(SliceFrameNumber x0, IntPtr x1);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void AdvancedGazeCallback(SliceAdvancedEyeTrackingData x0, IntPtr x1);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void HeadsetPosesCallback(SliceHeadsetPose x0, IntPtr x1);

    /// <summary>
    /// Unlike the slice-based callbacks, this one delivers one object per call, together with its
    /// vertex and index slices.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ObjectGeometriesCallback(
        ObjectGeometry x0,
        ObjectGeometryData x1,
        IntPtr x2
    );

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ObjectPosesCallback(SliceObjectPose x0, IntPtr x1);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ColliderGeometriesCallback(SliceColliderGeometry x0, IntPtr x1);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ColliderPosesCallback(SliceColliderPose x0, IntPtr x1);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ImageCallback(ImageData x0, IntPtr x1);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void Gizmo3DCallback(SliceGizmo3D x0, IntPtr x1);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void VideoMetaCallback(OptionVideoFrameDescriptor x0, IntPtr x1);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void VideoDataCallback(
        VideoFrameDescriptor x0,
        Sliceu8 x1,
        IntPtr x2
    );
}
