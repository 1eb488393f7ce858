// `calibrate`: runs ConfigurationManager as a caller would, on targets 2 m ahead of the main camera,
// with the eye resting near each target (or lost) before it is collected.
using System;
using System.Linq;
using System.Threading;
using Tobii.Ocumen.Configuration;
using Tobii.XR;
using UnityEngine;

static class CalibrateCommand
{
    const int SettleFrames = 30;  // the eye rests on a target this long before it is collected (the tracker keeps 250 ms)

    // Target (camera space, metres) and how far right of it the eye looks, in degrees; null: no valid gaze.
    static readonly (Vector3 position, float? offDeg)[] Targets =
    {
        (new Vector3(0f, 0f, 2f), 0.2f),
        (new Vector3(-0.6f, 0.4f, 2f), 0.4f),
        (new Vector3(0.6f, 0.4f, 2f), 0.3f),
        (new Vector3(-0.6f, -0.4f, 2f), 0.5f),
        (new Vector3(0.6f, -0.4f, 2f), 7f),  // the eye strays: an outlier the model leaves out
        (new Vector3(0f, 0.4f, 2f), null),   // `gaze none`: the point fails
    };

    public static int Run(string[] args)
    {
        var ok = Calibrate(Scene(), new ConfigurationManager());
        EngineLoop.Quit();
        return ok ? 0 : 1;
    }

    static bool Calibrate(Transform targets, ConfigurationManager manager)
    {
        if (!Start("calibration 1", manager)) return false;
        for (var i = 0; i < Targets.Length; i++)
        {
            Look(Targets[i].position, Targets[i].offDeg);
            manager.Collect(targets.GetChild(i));
            if (!Await(manager, CalibrationState.AwaitingStimulus)) return false;
            var p = Targets[i].position;
            var gaze = Targets[i].offDeg is float off ? $"gaze {off}° off" : "gaze none";
            Console.WriteLine($"  target {i + 1} at ({p.x:0.00}, {p.y:0.00}, {p.z:0.00}), {gaze}: State {manager.State}");
        }
        manager.Compute();
        var computed = Await(manager, CalibrationState.Succeeded);
        Console.WriteLine($"  Compute: State {manager.State}, Outcome {manager.Outcome}");
        if (!computed || manager.Outcome != CalibrationOutcome.Succeeded) return false;
        PrintMetrics();

        if (!Start("calibration 2", manager)) return false;
        Look(Targets[0].position, 0f);
        manager.Collect(targets.GetChild(0));
        if (!Await(manager, CalibrationState.AwaitingStimulus)) return false;
        Console.WriteLine($"  target 1 collected: State {manager.State}");
        manager.Abort();
        var aborted = Await(manager, CalibrationState.Aborted);
        Console.WriteLine($"  Abort: State {manager.State}, Outcome {manager.Outcome}");
        manager.ResetState();
        Console.WriteLine($"ResetState: State {manager.State}, Outcome {manager.Outcome}");
        Console.WriteLine($"GetCalibrationMetrics after the abort: {ConfigurationManager.GetCalibrationMetrics().Count} points");

        Look(Vector3.forward, 0f);
        var guide = manager.PositionGuideData;
        Console.WriteLine($"PositionGuideData: left {guide.LeftEyePosition} {(guide.LeftEyePositionGuideValid ? "valid" : "not valid")}, " +
                          $"right {guide.RightEyePosition} {(guide.RightEyePositionGuideValid ? "valid" : "not valid")}");
        return aborted;
    }

    static bool Start(string name, ConfigurationManager manager)
    {
        manager.Start();
        Await(manager, CalibrationState.AwaitingStimulus, CalibrationState.Failed);
        Console.WriteLine($"{name}: Start: State {manager.State}");
        return manager.State == CalibrationState.AwaitingStimulus;
    }

    /// <summary>
    /// The main camera at the origin and the targets under one root, which it returns.
    /// </summary>
    internal static Transform Scene()
    {
        Transform targets = null;
        EngineLoop.RegisterScene("calibrate", () =>
        {
            var camera = new GameObject("Main Camera") {tag = "MainCamera"};
            camera.AddComponent<Camera>();
            targets = new GameObject("Calibration Targets").transform;
            for (var i = 0; i < Targets.Length; i++)
            {
                var target = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                target.name = $"Target {i + 1}";
                target.transform.SetParent(targets, false);
                target.transform.localPosition = Targets[i].position;
                target.transform.localScale = Vector3.one * 0.02f;
            }
        });
        EngineLoop.LoadScene("calibrate");
        return targets;
    }

    /// <summary>
    /// Waits until the manager's state is one of `states`, as a caller polling it each frame. Before each frame the
    /// worker gets up to a second to act, so no frame (and no gaze sample) passes while it works; at most 10 frames.
    /// </summary>
    internal static bool Await(ConfigurationManager manager, params CalibrationState[] states)
    {
        for (var frame = 0; frame < 10; frame++)
        {
            if (SpinWait.SpinUntil(() => states.Contains(manager.State), 1000)) return true;
            EngineLoop.RunFrame();
        }
        Console.WriteLine($"  no {string.Join(" or ", states)} after 10 frames: State {manager.State}");
        if (manager.State == CalibrationState.AwaitingStimulus) manager.Abort();  // lets the worker end
        return false;
    }

    /// <summary>
    /// The eye rests `offDeg` right of the target for SettleFrames frames, with a small fixed tremor; null: no gaze.
    /// </summary>
    static void Look(Vector3 target, float? offDeg)
    {
        for (var frame = 0; frame < SettleFrames; frame++)
        {
            TrackerInput.GazeDirection = offDeg is float off
                ? Quaternion.Euler(0.1f * (frame % 3 - 1), off + 0.15f * (frame % 2 * 2 - 1), 0f) * target.normalized
                : (Vector3?) null;
            EngineLoop.RunFrame();
        }
    }

    static void PrintMetrics()
    {
        var metrics = ConfigurationManager.GetCalibrationMetrics();
        Console.WriteLine($"GetCalibrationMetrics: {metrics.Count} points");
        foreach (var m in metrics)
            Console.WriteLine($"  ({m.Point.x:0.000}, {m.Point.y:0.000}, {m.Point.z:0.000}) left {Eye(m.Left)}; right {Eye(m.Right)}");
    }

    static string Eye(CalibrationPointDataPerEye e) =>
        $"{(e.Valid ? "valid" : "not valid")}, {(e.Used ? "used" : "not used")}, " +
        $"bias {e.BiasRad:0.0000} rad ({e.BiasRad * Mathf.Rad2Deg:0.00}°), precision {e.PrecisionRad:0.0000} rad ({e.PrecisionRad * Mathf.Rad2Deg:0.00}°)";
}
