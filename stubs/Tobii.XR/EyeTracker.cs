// Stand-in for the eye tracker's sampling (stand-in-only, internal): 120 Hz samples from TrackerInput on the engine clock, and a head-pose history.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tobii.XR
{
    internal static class EyeTracker
    {
        public const long SystemEpochUs = 1_000_000_000;  // the system clock reads this when the engine clock is 0
        public const long DeviceOffsetUs = 250_000_000;   // the device clock runs this far behind the system clock
        public const int SampleHz = 120, QueueCap = 30;   // QueuedData keeps the newest 250 ms
        public const long HistoryUs = 2_000_000, RecentUs = 250_000;
        public const float EyeOffset = 0.032f, EyeBoxMm = 20f;
        public static readonly IntPtr DeviceHandle = new IntPtr(0x7E1E);

        public static readonly Queue<TobiiXR_AdvancedEyeTrackingData> Queued = new Queue<TobiiXR_AdvancedEyeTrackingData>();
        public static TobiiXR_AdvancedEyeTrackingData Latest = new TobiiXR_AdvancedEyeTrackingData();

        struct Pose { public long Ts; public Vector3 Pos; public Quaternion Rot; public Vector3 Scale; public Matrix4x4 M; }
        static readonly List<Pose> History = new List<Pose>();
        static readonly Queue<(long ts, Vector3 dir)> Recent = new Queue<(long, Vector3)>(); // guarded by itself
        static long _startUs = -1, _nextSample, _lastNow = -1;

        public static long SystemNow => EngineLoop.RealtimeMicroseconds + SystemEpochUs;

        static int _listening;

        /// <summary>Starts listening to the engine's frames once (any thread).</summary>
        public static void Listen()
        {
            if (System.Threading.Interlocked.Exchange(ref _listening, 1) == 0) EngineLoop.FrameStarted += Tick;
        }

        /// <summary>Listens to the engine's frames again, in case the engine dropped its listeners (main thread).</summary>
        public static void Ensure()
        {
            _listening = 1;
            EngineLoop.FrameStarted -= Tick;
            EngineLoop.FrameStarted += Tick;
        }

        public static void Restart()
        {
            Clear();
            Ensure();
        }

        static void Clear()
        {
            Queued.Clear();
            History.Clear();
            lock (Recent) Recent.Clear();
            Latest = new TobiiXR_AdvancedEyeTrackingData();
            _startUs = _lastNow = -1;
        }

        static void Tick()
        {
            var now = EngineLoop.RealtimeMicroseconds;
            if (now <= _lastNow) Clear(); // the engine clock restarted (one tick per frame otherwise)
            _lastNow = now;
            RecordHeadPose(now + SystemEpochUs);
            if (_startUs < 0) { _startUs = now; _nextSample = 0; }
            // Skip what the capped queue would drop anyway (only after a long gap without frames).
            var skipTo = (now - _startUs) * SampleHz / 1_000_000 - QueueCap;
            if (_nextSample < skipTo) _nextSample = skipTo;
            for (long t; (t = _startUs + _nextSample * 1_000_000 / SampleHz) <= now; _nextSample++)
                Produce(t + SystemEpochUs);
        }

        static void Produce(long systemUs)
        {
            var gaze = TrackerInput.GazeDirection;
            var closed = TrackerInput.EyesClosed;
            var valid = gaze.HasValue && !closed && gaze.Value.sqrMagnitude > 0f;
            var dir = valid ? gaze.Value.normalized : Vector3.zero;
            var lens = Tobii.StreamEngine.Device.Lens();
            var d = new TobiiXR_AdvancedEyeTrackingData
            {
                SystemTimestamp = systemUs,
                DeviceTimestamp = systemUs - DeviceOffsetUs,
                GazeRay = new TobiiXR_GazeRay { IsValid = valid, Origin = Vector3.zero, Direction = dir },
                Left = Eye(valid, closed, -EyeOffset, dir, lens.left_xyz),
                Right = Eye(valid, closed, EyeOffset, dir, lens.right_xyz),
            };
            d.ConvergenceDistanceIsValid = Convergence(d.Left.GazeRay, d.Right.GazeRay, out d.ConvergenceDistance);
            Queued.Enqueue(d);
            while (Queued.Count > QueueCap) Queued.Dequeue();
            Latest = d;
            if (!valid) return;
            lock (Recent)
            {
                Recent.Enqueue((systemUs, dir));
                while (Recent.Peek().ts < systemUs - RecentUs) Recent.Dequeue();
            }
        }

        /// <summary>One eye, `x` metres right of the head origin, looking along the head-space gaze.</summary>
        static TobiiXR_AdvancedPerEyeData Eye(bool valid, bool closed, float x, Vector3 dir, Tobii.StreamEngine.tobii_vector3_t lens)
        {
            var origin = new Vector3(x, 0f, 0f);
            // Position guide: the eye's offset from its lens (tracker mm, x flipped to head space) over the
            // eye box; (0.5, 0.5) is an eye centred on the lens.
            var lensPos = StreamEngineDataMapper.GetUnityPositionFrom(lens);
            var offsetMm = (origin - lensPos) * 1000f;
            return new TobiiXR_AdvancedPerEyeData
            {
                GazeRay = new TobiiXR_GazeRay { IsValid = valid, Origin = valid ? origin : Vector3.zero, Direction = dir },
                IsBlinking = closed,
                PupilDiameter = valid ? TrackerInput.PupilDiameter : 0f,
                PupilDiameterValid = valid,
                PositionGuide = valid ? new Vector2(0.5f + offsetMm.x / EyeBoxMm, 0.5f - offsetMm.y / EyeBoxMm) : Vector2.zero,
                PositionGuideValid = valid,
            };
        }

        /// <summary>Distance from the head origin to the midpoint of the rays' closest approach; none for
        /// invalid, parallel or diverging rays.</summary>
        static bool Convergence(TobiiXR_GazeRay l, TobiiXR_GazeRay r, out float distance)
        {
            distance = 0f;
            if (!l.IsValid || !r.IsValid) return false;
            var w = l.Origin - r.Origin;
            float a = Vector3.Dot(l.Direction, l.Direction), b = Vector3.Dot(l.Direction, r.Direction), c = Vector3.Dot(r.Direction, r.Direction);
            float dd = Vector3.Dot(l.Direction, w), e = Vector3.Dot(r.Direction, w), den = a * c - b * b;
            if (den < 1e-9f) return false;
            float sl = (b * e - c * dd) / den, sr = (a * e - b * dd) / den;
            if (sl <= 0f || sr <= 0f) return false;
            distance = ((l.Origin + l.Direction * sl + r.Origin + r.Direction * sr) * 0.5f).magnitude;
            return true;
        }

        /// <summary>Valid head-space gaze directions sampled in the last 250 ms (any thread).</summary>
        public static List<Vector3> RecentGaze()
        {
            var from = SystemNow - RecentUs;
            var list = new List<Vector3>();
            lock (Recent)
                foreach (var (ts, dir) in Recent)
                    if (ts >= from) list.Add(dir);
            return list;
        }

        static void RecordHeadPose(long systemUs)
        {
            var cam = Camera.main;
            if (cam == null) return;
            var t = cam.transform;
            var m = t.localToWorldMatrix;
            History.Add(new Pose { Ts = systemUs, Pos = t.position, Rot = t.rotation, Scale = ColumnLengths(m), M = m });
            var drop = 0;
            while (drop < History.Count && History[drop].Ts < systemUs - HistoryUs) drop++;
            History.RemoveRange(0, drop);
        }

        static Vector3 ColumnLengths(Matrix4x4 m) => new Vector3(
            Mathf.Sqrt(m.m00 * m.m00 + m.m10 * m.m10 + m.m20 * m.m20),
            Mathf.Sqrt(m.m01 * m.m01 + m.m11 * m.m11 + m.m21 * m.m21),
            Mathf.Sqrt(m.m02 * m.m02 + m.m12 * m.m12 + m.m22 * m.m22));

        /// <summary>Head pose at a system timestamp, interpolated between the frames around it.</summary>
        public static bool HeadPoseAt(long systemUs, out Matrix4x4 matrix)
        {
            matrix = default;
            if (History.Count == 0 || systemUs < History[0].Ts || systemUs > History[History.Count - 1].Ts) return false;
            var i = History.FindLastIndex(p => p.Ts <= systemUs);
            var a = History[i];
            if (a.Ts == systemUs || i + 1 == History.Count) { matrix = a.M; return true; }
            var b = History[i + 1];
            var f = (float)((systemUs - a.Ts) / (double)(b.Ts - a.Ts));
            matrix = Matrix4x4.TRS(Vector3.Lerp(a.Pos, b.Pos, f), Quaternion.Lerp(a.Rot, b.Rot, f), Vector3.Lerp(a.Scale, b.Scale, f));
            return true;
        }

        /// <summary>The head's local-to-world matrix now (identity without a main camera).</summary>
        public static Matrix4x4 HeadMatrix()
        {
            var cam = Camera.main;
            return cam == null ? Matrix4x4.identity : cam.transform.localToWorldMatrix;
        }

        /// <summary>Angle between two directions in radians (double precision, any lengths).</summary>
        public static double AngleRad(Vector3 a, Vector3 b)
        {
            double cx = (double)a.y * b.z - (double)a.z * b.y, cy = (double)a.z * b.x - (double)a.x * b.z, cz = (double)a.x * b.y - (double)a.y * b.x;
            return Math.Atan2(Math.Sqrt(cx * cx + cy * cy + cz * cz), (double)a.x * b.x + (double)a.y * b.y + (double)a.z * b.z);
        }
    }
}
