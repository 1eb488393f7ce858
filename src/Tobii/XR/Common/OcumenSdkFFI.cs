/*
 * Declares interop types shared with the native SDK: logger settings and messages, rays, versions,
 * encoded video frames with frame metadata, error codes and the cdecl log callback. In every
 * struct, the sequential field order defines the marshalled layout.
 */
using System;
using System.Runtime.InteropServices;

namespace Tobii.XR.Common
{
        [Serializable]
    public struct LoggerConfiguration
    {
        public LogLevel log_level;
        public uint max_log_wait_ms;
    }

    [Serializable]
    public struct Rayf32
    {
        public Point3f32 origin;
        public Vector3f32 direction;
    }

    [Serializable]
    public struct EncodedVideoFrame
    {
        public FrameMeta meta;
        public Sliceu8 data;
    }

    public enum LogLevel
    {
        Off = 0,
        Error = 1,
        Warn = 2,
        Info = 3,
        Debug = 4,
        Trace = 5
    }

    [Serializable]
    public struct LogMessage
    {
        public LogLevel level;
        [MarshalAs(UnmanagedType.LPStr)] public string message;
        [MarshalAs(UnmanagedType.LPStr)] public string file;
        public uint line;
    }

    [Serializable]
    public struct Version
    {
        public byte major;
        public byte minor;
        public byte patch;
        public long build;
    }

    [Serializable]
    public struct FrameMeta
    {
        public FrameType frame_type;
        public uint frame_id;
        public Optionu32 depends_on;
        public long rendered_time;
    }

    public enum FrameType
    {
        Unknown = 0,
        Init = 1,
        KeyFrame = 2,
        DependsOnPrior = 3
    }

    /// <summary>
    /// Numeric codes come from the native SDK; Success must stay 0.
    /// </summary>
    public enum Error
    {
        Success = 0,
        NullPointerPassed = 1,
        Panic = 2,
        Error = 3
    }
    /// <summary>
    /// Native code calls this with each LogMessage. Its message and file fields are copied from
    /// char pointers into managed strings during marshalling, and the delegate must stay referenced
    /// while native code may still call it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void LogCallback(LogMessage x0);
}
