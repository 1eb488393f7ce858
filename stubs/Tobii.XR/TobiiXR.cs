// Stand-in for the Tobii XR SDK (Tobii.XR): gaze, advanced data, provider and helpers, computed from TrackerInput and the main camera.
using System;
using System.Collections.Generic;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.XR;

namespace Tobii.XR
{
    public enum TobiiXR_TrackingSpace { Local, World }

    public struct TobiiXR_GazeRay
    {
        public Vector3 Origin;
        public Vector3 Direction;
        public bool IsValid;
    }

    public class TobiiXR_EyeTrackingData
    {
        public float Timestamp;  // engine real time in seconds
        public TobiiXR_GazeRay GazeRay;
        public bool IsLeftEyeBlinking;
        public bool IsRightEyeBlinking;
    }

    public struct TobiiXR_AdvancedPerEyeData
    {
        public TobiiXR_GazeRay GazeRay;   // head space; origin is the eye, 32 mm left/right of the head origin
        public float PupilDiameter;       // millimetres
        public bool PupilDiameterValid;
        public bool IsBlinking;
        public Vector2 PositionGuide;     // eye position against its lens, (0.5, 0.5) = centred
        public bool PositionGuideValid;
    }

    public class TobiiXR_AdvancedEyeTrackingData
    {
        public long SystemTimestamp;      // µs, TobiiXR.Advanced.GetSystemTimestamp clock
        public long DeviceTimestamp;      // µs, device clock
        public TobiiXR_GazeRay GazeRay;   // combined gaze, head space
        public float ConvergenceDistance;
        public bool ConvergenceDistanceIsValid;
        public TobiiXR_AdvancedPerEyeData Left;
        public TobiiXR_AdvancedPerEyeData Right;
    }

    public struct TobiiXR_AdvancedTimesyncData
    {
        public long StartSystemTimestamp;
        public long EndSystemTimestamp;
        public long DeviceTimestamp;
    }

    public static class TobiiXR
    {
        /// <summary>Gaze now: Local is head space (origin at the head, direction normalized), World is that
        /// ray through the main camera's pose. Invalid without a gaze direction or with closed eyes.</summary>
        public static TobiiXR_EyeTrackingData GetEyeTrackingData(TobiiXR_TrackingSpace space)
        {
            EyeTracker.Ensure();
            var gaze = TrackerInput.GazeDirection;
            var closed = TrackerInput.EyesClosed;
            var data = new TobiiXR_EyeTrackingData
            {
                Timestamp = EngineLoop.RealtimeMicroseconds / 1e6f,
                IsLeftEyeBlinking = closed,
                IsRightEyeBlinking = closed,
            };
            if (!gaze.HasValue || closed || gaze.Value.sqrMagnitude == 0f) return data;
            var ray = new TobiiXR_GazeRay { IsValid = true, Origin = Vector3.zero, Direction = gaze.Value.normalized };
            if (space == TobiiXR_TrackingSpace.World)
            {
                var m = EyeTracker.HeadMatrix();
                ray.Origin = m.MultiplyPoint3x4(ray.Origin);
                ray.Direction = m.MultiplyVector(ray.Direction).normalized;
            }
            data.GazeRay = ray;
            return data;
        }

        public static class Advanced
        {
            /// <summary>The newest samples (120 Hz, up to the start of this frame), oldest first; capped at 30.</summary>
            public static Queue<TobiiXR_AdvancedEyeTrackingData> QueuedData
            {
                get { EyeTracker.Ensure(); return EyeTracker.Queued; }
            }

            public static TobiiXR_AdvancedEyeTrackingData LatestData
            {
                get { EyeTracker.Ensure(); return EyeTracker.Latest; }
            }

            public static long GetSystemTimestamp() => EyeTracker.SystemNow;

            /// <summary>The head pose at that system time, from the poses recorded each frame (last 2 s).</summary>
            public static bool TryGetLocalToWorldMatrixFor(long systemTimestamp, out Matrix4x4 matrix)
            {
                EyeTracker.Ensure();
                return EyeTracker.HeadPoseAt(systemTimestamp, out matrix);
            }

            struct TimesyncJob : IJob
            {
                public Box Result;
                public void Execute()
                {
                    var start = EyeTracker.SystemNow;
                    var device = EyeTracker.SystemNow - EyeTracker.DeviceOffsetUs;
                    Result.Data = new TobiiXR_AdvancedTimesyncData { StartSystemTimestamp = start, DeviceTimestamp = device, EndSystemTimestamp = EyeTracker.SystemNow };
                }
            }

            class Box { public TobiiXR_AdvancedTimesyncData Data; }

            static JobHandle _timesyncHandle;
            static Box _timesync;

            /// <summary>Reads system, device and system clock in a row, as a job.</summary>
            public static JobHandle StartTimesyncJob()
            {
                _timesync = new Box();
                _timesyncHandle = new TimesyncJob { Result = _timesync }.Schedule();
                return _timesyncHandle;
            }

            /// <summary>Completes the job and returns its clock readings; null if none was started.</summary>
            public static TobiiXR_AdvancedTimesyncData? FinishTimesyncJob()
            {
                if (_timesync == null) return null;
                _timesyncHandle.Complete();
                var data = _timesync.Data;
                _timesync = null;
                return data;
            }
        }

        public static class Internal
        {
            static readonly TobiiProvider TheProvider = new TobiiProvider();

            public static IEyeTrackingProvider Provider => TheProvider;

            public static readonly TobiiXR_Settings Settings = new TobiiXR_Settings();
        }
    }

    public class TobiiXR_Settings
    {
        public IEyeTrackingProvider GetProvider() => TobiiXR.Internal.Provider;
    }

    public interface IEyeTrackingProvider
    {
    }

    public class TobiiProvider : IEyeTrackingProvider
    {
        public TobiiProvider() => EyeTracker.Listen();  // the tracker samples from the provider's creation

        public StreamEngineContext InternalHandle { get; } = new StreamEngineContext();

        /// <summary>The head pose now (the main camera's local-to-world matrix).</summary>
        public Matrix4x4 GetLocalToWorldMatrix() => EyeTracker.HeadMatrix();

        /// <summary>Per-eye position guide of the latest sample.</summary>
        public PositionGuideData PositionGuideData
        {
            get
            {
                var d = EyeTracker.Latest;
                return new PositionGuideData
                {
                    LeftEyePosition = d.Left.PositionGuide, LeftEyePositionGuideValid = d.Left.PositionGuideValid,
                    RightEyePosition = d.Right.PositionGuide, RightEyePositionGuideValid = d.Right.PositionGuideValid,
                };
            }
        }
    }

    /// <summary>A provider driven by the mouse; never active here (no mouse gaze in this program).</summary>
    public class MouseProvider : IEyeTrackingProvider
    {
    }

    public class StreamEngineContext
    {
        /// <summary>The Stream Engine device handle; zero while no tracker is connected.</summary>
        public IntPtr Device => TrackerInput.Connected ? EyeTracker.DeviceHandle : IntPtr.Zero;
    }

    public struct PositionGuideData
    {
        public Vector2 LeftEyePosition;
        public bool LeftEyePositionGuideValid;
        public Vector2 RightEyePosition;
        public bool RightEyePositionGuideValid;
    }

    public static class StreamEngineDataMapper
    {
        /// <summary>Tracker millimetres (x pointing left) to Unity metres (x pointing right).</summary>
        public static Vector3 GetUnityPositionFrom(Tobii.StreamEngine.tobii_vector3_t p) =>
            new Vector3((0f - p.x) / 1000f, p.y / 1000f, p.z / 1000f); // 0f - x: no negative zero
    }

    public static class CameraHelper
    {
        public static Camera GetMainCamera() => Camera.main;

        public static Transform GetCameraTransform()
        {
            var cam = Camera.main;
            return cam == null ? null : cam.transform;
        }
    }

    public class ControllerManager
    {
        public static ControllerManager Instance { get; } = new ControllerManager();

        int _frame = -1;
        bool _down, _pressed;

        /// <summary>True in the frame a controller trigger went down (for every caller in that frame).</summary>
        public bool AnyTriggerPressed()
        {
            var frame = Time.frameCount;
            if (frame == _frame) return _pressed;
            var wasDown = _frame == frame - 1 && _down;
            _frame = frame;
            _down = false;
            var devices = new List<InputDevice>();
            InputDevices.GetDevicesWithCharacteristics(InputDeviceCharacteristics.Controller, devices);
            foreach (var device in devices)
                if (device.TryGetFeatureValue(CommonUsages.triggerButton, out var trigger) && trigger)
                    _down = true;
            _pressed = _down && !wasDown;
            return _pressed;
        }
    }
}
