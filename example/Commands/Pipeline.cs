// The `pipeline` command: a tracker run over gaze that changes, a head turn and a blink, windowed by
// DataWindow each frame, then run through the filter pipeline and read back as a time series per attribute.
using System;
using System.Collections.Generic;
using System.Globalization;
using Tobii.Ocumen.Filters;
using Tobii.XR;
using UnityEngine;

static class PipelineCommand
{
    internal const string Definition = "blink; gaze_velocity saccade_threshold=40";
    internal const long WindowUs = 1_000_000;

    /// <summary>
    /// What the user does, a stretch of frames at a time: gaze in head space (null: tracking lost),
    /// eyes closed, head turn in degrees per frame.
    /// </summary>
    static readonly (int frames, Vector3? gaze, bool closed, float turn, string what)[] Input =
    {
        (12, new Vector3(0, 0, 1), false, 0, "gaze ahead"),
        (12, new Vector3(0.17633f, 0, 1), false, 0, "gaze 10 deg right (a saccade)"),
        (12, new Vector3(0.17633f, 0, 1), false, 0.5f, "head turns 0.5 deg/frame (30 deg/s), gaze held in the head"),
        (9, new Vector3(0.17633f, 0, 1), true, 0, "blink"),
        (15, new Vector3(0, 0, 1), false, 0, "gaze ahead"),
        (6, null, false, 0, "tracking lost"),
    };

    public static int Run(string[] args)
    {
        var definition = args.Length > 0 ? string.Join(" ", args) : Definition;
        Console.WriteLine($"pipeline \"{definition}\", window {WindowUs / 1000} ms; times in ms of the tracker clock since frame 0");
        try
        {
            var t0 = Epoch;
            var window = Feed(true);
            using var pipeline = Pipeline.Create(definition);
            pipeline.Execute(window.FrameData.ToArray(), window.EyeTrackingData.ToArray());
            var ok = Print<bool>(pipeline, "blink", "is_blinking", t0)
                     & Print<byte>(pipeline, "blink", "closed_eyes", t0)
                     & Print<uint>(pipeline, "blink", "blink_count", t0)
                     & Print<float>(pipeline, "blink", "duration_ms", t0)
                     & Print<float>(pipeline, "gaze_velocity", "velocity", t0)
                     & Print<uint>(pipeline, "gaze_velocity", "interval_us", t0)
                     & Print<bool>(pipeline, "gaze_velocity", "is_saccade", t0)
                     & Print<byte>(pipeline, "gaze_velocity", "eyes", t0);
            return ok ? 0 : 1;
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e.Message);
            return 1;
        }
    }

    /// <summary>
    /// Loads a scene with the main camera, plays the input over its frames and ticks a window after each.
    /// </summary>
    internal static DataWindow Feed(bool print)
    {
        EngineLoop.RegisterScene("pipeline", () =>
        {
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
        });
        EngineLoop.LoadScene("pipeline");
        var head = Camera.main.transform;
        var window = new DataWindow(WindowUs);
        TobiiXR.Advanced.QueuedData.Clear(); // the tracker samples from the first frame on
        var frame = 0;
        foreach (var (frames, gaze, closed, turn, what) in Input)
        {
            if (print) Console.WriteLine($"  frames {frame + 1}-{frame + frames} ({Ms(frame * 1_000_000L / 60)}-{Ms((frame + frames) * 1_000_000L / 60)}): {what}");
            TrackerInput.GazeDirection = gaze;
            TrackerInput.EyesClosed = closed;
            for (var i = 0; i < frames; i++, frame++)
            {
                head.Rotate(new Vector3(0, -turn, 0));
                EngineLoop.RunFrame();
                window.Tick();
            }
        }
        if (print)
        {
            var eyes = window.EyeTrackingData.ToArray();
            var poses = window.FrameData.ToArray();
            var t0 = Epoch;
            Console.WriteLine($"window after {frame} frames: {eyes.Length} eye samples {Ms(eyes[0].system_timestamp.Value - t0)}-{Ms(eyes[eyes.Length - 1].system_timestamp.Value - t0)}, " +
                              $"{poses.Length} frames {Ms(poses[0].system_timestamp.Value - t0)}-{Ms(poses[poses.Length - 1].system_timestamp.Value - t0)}");
        }
        return window;
    }

    /// <summary>
    /// One attribute's series, runs of entries as "from-to value xcount" ("-": invalid; numbers that stay
    /// within 0.1% of the run's first are one run, shown "min..max"); false if the query failed.
    /// </summary>
    static bool Print<T>(Pipeline pipeline, string algorithm, string attribute, long t0) where T : struct
    {
        var series = new TimeSeries<T>(16);
        try { pipeline.QueryResult(algorithm, attribute, series); }
        catch (Exception e)
        {
            Console.WriteLine($"{algorithm}.{attribute}: {e.Message}");
            return false;
        }
        var runs = new List<string>();
        for (uint start = 0, end; start < series.Count; start = end)
        {
            var first = Number(series.Get(start));
            double min = first ?? 0, max = min;
            for (end = start + 1; end < series.Count; end++)
            {
                var v = Number(series.Get(end));
                if (v.HasValue != first.HasValue || v.HasValue && Math.Abs(v.Value - first.Value) > 1e-3 * Math.Abs(first.Value)) break;
                min = Math.Min(min, v ?? 0);
                max = Math.Max(max, v ?? 0);
            }
            var text = first == null ? "-" : series.Get(start) is bool b ? (b ? "true" : "false") : F(min) == F(max) ? F(min) : $"{F(min)}..{F(max)}";
            var from = Ms(series.Timestamps[start].Value - t0);
            runs.Add(end - start == 1 ? $"{from} {text}" : $"{from}-{Ms(series.Timestamps[end - 1].Value - t0)} {text} x{end - start}");
        }
        Console.WriteLine($"{algorithm}.{attribute} ({typeof(T).Name}, {series.Count}): {string.Join(", ", runs)}");
        return true;
    }

    static double? Number<T>(T? value) where T : struct => value.HasValue ? Convert.ToDouble(value.Value) : (double?) null;

    static string F(double v) => v.ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>
    /// The tracker clock at frame 0.
    /// </summary>
    internal static long Epoch => TobiiXR.Advanced.GetSystemTimestamp() - EngineLoop.RealtimeMicroseconds;

    static string Ms(long us) => (us / 1000.0).ToString("0.#", CultureInfo.InvariantCulture);
}
