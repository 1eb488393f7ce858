// Stand-in for the Tobii Stream Engine device API (Tobii.StreamEngine): calibration and device settings, kept in a small file like a device keeps them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Tobii.XR;
using UnityEngine;

namespace Tobii.StreamEngine
{
    public enum tobii_error_t
    {
        TOBII_ERROR_NO_ERROR = 0,
        TOBII_ERROR_CONNECTION_FAILED = 5,
        TOBII_ERROR_INVALID_PARAMETER = 8,
        TOBII_ERROR_CALIBRATION_NOT_STARTED = 10,
        TOBII_ERROR_OPERATION_FAILED = 13,
        TOBII_ERROR_CALIBRATION_BUSY = 15,
    }

    public enum tobii_enabled_eye_t { TOBII_ENABLED_EYE_LEFT = 0, TOBII_ENABLED_EYE_RIGHT = 1, TOBII_ENABLED_EYE_BOTH = 2 }

    public enum tobii_state_t { TOBII_STATE_CALIBRATION_ID = 6 }

    public enum tobii_lens_configuration_writable_t { TOBII_LENS_CONFIGURATION_NOT_WRITABLE = 0, TOBII_LENS_CONFIGURATION_WRITABLE = 1 }

    public enum tobii_calibration_stimulus_point_status_t
    {
        TOBII_CALIBRATION_STIMULUS_POINT_STATUS_FAILED = -1,  // no valid gaze when collected
        TOBII_CALIBRATION_STIMULUS_POINT_STATUS_UNUSED = 0,   // valid, but an outlier the model left out
        TOBII_CALIBRATION_STIMULUS_POINT_STATUS_USED = 1,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_vector3_t { public float x, y, z; }

    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_lens_configuration_t { public tobii_vector3_t left_xyz, right_xyz; }

    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_calibration_stimulus_point_data_t
    {
        public tobii_vector3_t point_xyz;  // tracker millimetres, x pointing left
        public tobii_calibration_stimulus_point_status_t left_status;
        public float left_bias;            // radians
        public float left_precision;       // radians
        public tobii_calibration_stimulus_point_status_t right_status;
        public float right_bias;
        public float right_precision;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_calibration_stimulus_points_t
    {
        public int stimulus_point_count;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public tobii_calibration_stimulus_point_data_t[] stimulus_points;
    }

    public static class Interop
    {
        public static tobii_error_t tobii_calibration_start(IntPtr device, tobii_enabled_eye_t enabled_eye) =>
            Device.Run(device, d => d.Start(enabled_eye));

        public static tobii_error_t tobii_calibration_clear(IntPtr device) => Device.Run(device, d => d.Clear());

        public static tobii_error_t tobii_calibration_collect_data_3d(IntPtr device, float x, float y, float z) =>
            Device.Run(device, d => d.Collect(new tobii_vector3_t { x = x, y = y, z = z }));

        public static tobii_error_t tobii_calibration_compute_and_apply(IntPtr device) => Device.Run(device, d => d.ComputeAndApply());

        public static tobii_error_t tobii_calibration_stop(IntPtr device) => Device.Run(device, d => d.Stop());

        public static tobii_error_t tobii_calibration_stimulus_points_get(IntPtr device, out tobii_calibration_stimulus_points_t points)
        {
            var result = default(tobii_calibration_stimulus_points_t);
            var error = Device.Run(device, d =>
            {
                result.stimulus_points = new tobii_calibration_stimulus_point_data_t[Device.MaxPoints];
                d.Points.CopyTo(result.stimulus_points);
                result.stimulus_point_count = d.Points.Count;
                return tobii_error_t.TOBII_ERROR_NO_ERROR;
            });
            points = result;
            return error;
        }

        public static tobii_error_t tobii_get_enabled_eye(IntPtr device, out tobii_enabled_eye_t enabled_eye)
        {
            var eye = default(tobii_enabled_eye_t);
            var error = Device.Run(device, d => { eye = d.EnabledEye; return tobii_error_t.TOBII_ERROR_NO_ERROR; });
            enabled_eye = eye;
            return error;
        }

        public static tobii_error_t tobii_lens_configuration_writable(IntPtr device, out tobii_lens_configuration_writable_t writable)
        {
            var w = default(tobii_lens_configuration_writable_t);
            var error = Device.Run(device, d =>
            {
                w = d.LensWritable ? tobii_lens_configuration_writable_t.TOBII_LENS_CONFIGURATION_WRITABLE
                                   : tobii_lens_configuration_writable_t.TOBII_LENS_CONFIGURATION_NOT_WRITABLE;
                return tobii_error_t.TOBII_ERROR_NO_ERROR;
            });
            writable = w;
            return error;
        }

        public static tobii_error_t tobii_get_lens_configuration(IntPtr device, out tobii_lens_configuration_t lens_config)
        {
            var lens = default(tobii_lens_configuration_t);
            var error = Device.Run(device, d => { lens = d.LensConfig; return tobii_error_t.TOBII_ERROR_NO_ERROR; });
            lens_config = lens;
            return error;
        }

        public static tobii_error_t tobii_get_state_uint32(IntPtr device, tobii_state_t state, out uint value)
        {
            uint v = 0;
            var error = Device.Run(device, d =>
            {
                if (state != tobii_state_t.TOBII_STATE_CALIBRATION_ID) return tobii_error_t.TOBII_ERROR_INVALID_PARAMETER;
                v = d.CalibrationId;
                return tobii_error_t.TOBII_ERROR_NO_ERROR;
            });
            value = v;
            return error;
        }

        public static string tobii_error_message(tobii_error_t error)
        {
            switch (error)
            {
                case tobii_error_t.TOBII_ERROR_NO_ERROR: return "No error.";
                case tobii_error_t.TOBII_ERROR_CONNECTION_FAILED: return "The eye tracker is not connected.";
                case tobii_error_t.TOBII_ERROR_INVALID_PARAMETER: return "An invalid parameter (or device handle) was passed.";
                case tobii_error_t.TOBII_ERROR_CALIBRATION_NOT_STARTED: return "No calibration is in progress.";
                case tobii_error_t.TOBII_ERROR_OPERATION_FAILED: return "The operation failed.";
                case tobii_error_t.TOBII_ERROR_CALIBRATION_BUSY: return "Another calibration is in progress.";
                default: return $"Unknown error {(int)error}.";
            }
        }
    }

    /// <summary>
    /// The device behind the handle. What a device keeps across runs (calibration points and id, enabled eye,
    /// lens configuration) is in &lt;persistentDataPath&gt;/tobii_device.txt; the running calibration session is not.
    /// </summary>
    internal sealed class Device
    {
        public const int MaxPoints = 32;
        const double OutlierRad = 5.0 * Math.PI / 180.0;  // a point further off than this is left out of the model
        const string FileName = "tobii_device.txt";

        static readonly object Gate = new object();
        static Device _open;

        string _path;
        public uint CalibrationId;
        public tobii_enabled_eye_t EnabledEye = tobii_enabled_eye_t.TOBII_ENABLED_EYE_BOTH;
        public bool LensWritable = true;
        public tobii_lens_configuration_t LensConfig = new tobii_lens_configuration_t
        {
            left_xyz = new tobii_vector3_t { x = 32f }, right_xyz = new tobii_vector3_t { x = -32f },
        };
        public List<tobii_calibration_stimulus_point_data_t> Points = new List<tobii_calibration_stimulus_point_data_t>();

        bool _calibrating;
        tobii_enabled_eye_t _calibrationEye;
        readonly List<tobii_calibration_stimulus_point_data_t> _collected = new List<tobii_calibration_stimulus_point_data_t>();

        /// <summary>Forgets the open device (its session too); the next call reads the file again.</summary>
        internal static void Close()
        {
            lock (Gate) _open = null;
        }

        internal static tobii_lens_configuration_t Lens()
        {
            lock (Gate) return Open().LensConfig;
        }

        internal static tobii_error_t Run(IntPtr handle, Func<Device, tobii_error_t> call)
        {
            if (handle == IntPtr.Zero || handle != EyeTracker.DeviceHandle) return tobii_error_t.TOBII_ERROR_INVALID_PARAMETER;
            if (!TrackerInput.Connected) return tobii_error_t.TOBII_ERROR_CONNECTION_FAILED;
            lock (Gate) return call(Open());
        }

        static Device Open() => _open ?? (_open = Load(Path.Combine(Application.persistentDataPath, FileName)));

        internal tobii_error_t Start(tobii_enabled_eye_t eye)
        {
            // A second start before a stop returns CALIBRATION_BUSY in this stub. Stream Engine
            // returns TOBII_ERROR_CALIBRATION_ALREADY_STARTED when the same client starts twice,
            // and keeps CALIBRATION_BUSY for when another client is already calibrating the
            // device.
            if (_calibrating) return tobii_error_t.TOBII_ERROR_CALIBRATION_BUSY;
            _calibrating = true;
            _calibrationEye = eye;
            _collected.Clear();
            return tobii_error_t.TOBII_ERROR_NO_ERROR;
        }

        internal tobii_error_t Clear()
        {
            if (!_calibrating) return tobii_error_t.TOBII_ERROR_CALIBRATION_NOT_STARTED;
            _collected.Clear();
            return tobii_error_t.TOBII_ERROR_NO_ERROR;
        }

        internal tobii_error_t Stop()
        {
            if (!_calibrating) return tobii_error_t.TOBII_ERROR_CALIBRATION_NOT_STARTED;
            _calibrating = false;
            _collected.Clear();
            return tobii_error_t.TOBII_ERROR_NO_ERROR;
        }

        /// <summary>
        /// Keeps the target with, per calibrated eye, the bias (angle between the target direction and the
        /// gaze direction now, both from the head origin in head space) and the precision (RMS angle of the
        /// last 250 ms of gaze samples around their mean). Without valid gaze the target is kept as failed and
        /// the call fails.
        /// </summary>
        internal tobii_error_t Collect(tobii_vector3_t target)
        {
            if (!_calibrating) return tobii_error_t.TOBII_ERROR_CALIBRATION_NOT_STARTED;
            var direction = StreamEngineDataMapper.GetUnityPositionFrom(target);
            if (direction.sqrMagnitude == 0f || float.IsNaN(direction.sqrMagnitude)) return tobii_error_t.TOBII_ERROR_INVALID_PARAMETER;
            if (_collected.Count == MaxPoints) return tobii_error_t.TOBII_ERROR_OPERATION_FAILED;

            var gaze = TrackerInput.GazeDirection;
            var valid = gaze.HasValue && !TrackerInput.EyesClosed && gaze.Value.sqrMagnitude > 0f;
            var status = tobii_calibration_stimulus_point_status_t.TOBII_CALIBRATION_STIMULUS_POINT_STATUS_FAILED;
            float bias = 0f, precision = 0f;
            if (valid)
            {
                bias = (float)EyeTracker.AngleRad(direction, gaze.Value);
                var samples = EyeTracker.RecentGaze();
                if (samples.Count == 0) samples.Add(gaze.Value.normalized);
                var mean = Vector3.zero;
                foreach (var s in samples) mean += s;
                precision = (float)Math.Sqrt(samples.Sum(s => Math.Pow(EyeTracker.AngleRad(s, mean), 2)) / samples.Count);
                status = bias > OutlierRad
                    ? tobii_calibration_stimulus_point_status_t.TOBII_CALIBRATION_STIMULUS_POINT_STATUS_UNUSED
                    : tobii_calibration_stimulus_point_status_t.TOBII_CALIBRATION_STIMULUS_POINT_STATUS_USED;
            }
            var failed = tobii_calibration_stimulus_point_status_t.TOBII_CALIBRATION_STIMULUS_POINT_STATUS_FAILED;
            bool left = _calibrationEye != tobii_enabled_eye_t.TOBII_ENABLED_EYE_RIGHT, right = _calibrationEye != tobii_enabled_eye_t.TOBII_ENABLED_EYE_LEFT;
            _collected.Add(new tobii_calibration_stimulus_point_data_t
            {
                point_xyz = target,
                left_status = left ? status : failed, left_bias = left ? bias : 0f, left_precision = left ? precision : 0f,
                right_status = right ? status : failed, right_bias = right ? bias : 0f, right_precision = right ? precision : 0f,
            });
            return valid ? tobii_error_t.TOBII_ERROR_NO_ERROR : tobii_error_t.TOBII_ERROR_OPERATION_FAILED;
        }

        /// <summary>Fails without a used target; otherwise the session's targets become the stored
        /// calibration under a new id, written to the device file.</summary>
        internal tobii_error_t ComputeAndApply()
        {
            if (!_calibrating) return tobii_error_t.TOBII_ERROR_CALIBRATION_NOT_STARTED;
            var used = tobii_calibration_stimulus_point_status_t.TOBII_CALIBRATION_STIMULUS_POINT_STATUS_USED;
            if (!_collected.Any(p => p.left_status == used || p.right_status == used)) return tobii_error_t.TOBII_ERROR_OPERATION_FAILED;
            Points = new List<tobii_calibration_stimulus_point_data_t>(_collected);
            CalibrationId++;
            Save();
            return tobii_error_t.TOBII_ERROR_NO_ERROR;
        }

        static string F(float v) => (v + 0f).ToString("R", CultureInfo.InvariantCulture);  // + 0f: no negative zero
        static string V(tobii_vector3_t v) => $"{F(v.x)} {F(v.y)} {F(v.z)}";
        static float P(string s) => float.Parse(s, CultureInfo.InvariantCulture);
        static tobii_vector3_t V(string[] w, int i) => new tobii_vector3_t { x = P(w[i]), y = P(w[i + 1]), z = P(w[i + 2]) };
        static T E<T>(string s) where T : struct, Enum => Enum.Parse<T>(s);

        void Save()
        {
            var lines = new List<string>
            {
                "# Tobii eye tracker stand-in: what the device keeps (millimetres, radians)",
                $"calibration_id {CalibrationId}",
                $"enabled_eye {EnabledEye}",
                $"lens_configuration_writable {(LensWritable ? 1 : 0)}",
                $"lens_left {V(LensConfig.left_xyz)}",
                $"lens_right {V(LensConfig.right_xyz)}",
            };
            foreach (var p in Points)
                lines.Add($"point {V(p.point_xyz)} {p.left_status} {F(p.left_bias)} {F(p.left_precision)} {p.right_status} {F(p.right_bias)} {F(p.right_precision)}");
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllLines(_path, lines);
        }

        static Device Load(string path)
        {
            var d = new Device { _path = path };
            if (!File.Exists(path)) return d;
            foreach (var line in File.ReadAllLines(path))
            {
                var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0 || w[0].StartsWith("#")) continue;
                switch (w[0])
                {
                    case "calibration_id": d.CalibrationId = uint.Parse(w[1], CultureInfo.InvariantCulture); break;
                    case "enabled_eye": d.EnabledEye = E<tobii_enabled_eye_t>(w[1]); break;
                    case "lens_configuration_writable": d.LensWritable = w[1] == "1"; break;
                    case "lens_left": d.LensConfig.left_xyz = V(w, 1); break;
                    case "lens_right": d.LensConfig.right_xyz = V(w, 1); break;
                    case "point" when d.Points.Count < MaxPoints:
                        d.Points.Add(new tobii_calibration_stimulus_point_data_t
                        {
                            point_xyz = V(w, 1),
                            left_status = E<tobii_calibration_stimulus_point_status_t>(w[4]), left_bias = P(w[5]), left_precision = P(w[6]),
                            right_status = E<tobii_calibration_stimulus_point_status_t>(w[7]), right_bias = P(w[8]), right_precision = P(w[9]),
                        });
                        break;
                }
            }
            return d;
        }
    }
}
