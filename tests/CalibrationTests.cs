/*
 * Runs calibration end to end and checks what is stored and what is drawn from it. The first two
 * tests go through the calibrate command and the calibration-info scene with typed commands. They
 * then read the stored metrics and the discs and labels the scenes build under the camera. The
 * other tests drive a ConfigurationManager directly: its requests reach a worker, so a step is
 * followed by CalibrateCommand.Await for the expected state before anything is asserted. Device
 * reaches the native device handle the provider uses, so a test can start or stop a session behind
 * the manager's back and see whether one was left open.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Tobii.Ocumen.Configuration;
using Tobii.StreamEngine;
using Tobii.XR;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CalibrationTests : EngineTest
{
    static IntPtr Device => ((TobiiProvider)TobiiXR.Internal.Provider).InternalHandle.Device;

    [Fact]
    public void CalibrateStoresAPointPerTargetThatTheMetricsSceneDraws()
    {
        Assert.Equal(0, CalibrateCommand.Run(new string[0]));
        Assert.True(Logged("Calibration completed") && Logged("Calibration aborted"));
        var metrics = ConfigurationManager.GetCalibrationMetrics();
        // One letter per stored point: the first five have both eyes valid and the sixth does not;
        // the used string differs only at the fifth, a valid point left out of the model.
        Assert.Equal("TTTTTF", string.Concat(metrics.Select(m => m.Left.Valid && m.Right.Valid ? "T" : "F")));
        Assert.Equal("TTTTFF", string.Concat(metrics.Select(m => m.Left.Used && m.Right.Used ? "T" : "F")));

        Scenes.Build("calibration-metrics", new string[0]);
        Run("frames 1");
        var root = Find("Main Camera/Calibration Metrics").transform;
        // Each point has four children: three discs for one, two and three standard deviations,
        // then a label, so point i's children start at 4·i.
        Assert.Equal(4 * metrics.Count, root.childCount);
        for (var i = 0; i < metrics.Count; i++)
        {
            var eye = metrics[i].Right;
            for (var n = 1; n <= 3; n++)
            {
                var disc = root.GetChild(4 * i + n - 1);
                // Only the right eye sizes the discs: the diameter spans n precisions plus the
                // bias either side at the point's distance; for a point 2 m away with bias 0.36°
                // and precision 0.17°, the third disc is 2·tan(0.87°)·2 ≈ 0.061.
                Assert.Equal(2 * Mathf.Tan(n * eye.PrecisionRad + eye.BiasRad) * metrics[i].Point.magnitude, disc.localScale.x, 5);
                Assert.Equal($"StdDev{n}", disc.GetComponent<MeshRenderer>().sharedMaterial.name);
            }
            var label = (RectTransform)root.GetChild(4 * i + 3);
            // Labels point outward: right of centre a label is pivoted at its left edge, sits
            // further right than the point and is bottom-left aligned; left of centre it mirrors
            // that.
            var right = metrics[i].Point.x > 0;
            Assert.Equal(right ? 0f : 1f, label.pivot.x);
            Assert.Equal(right, label.localPosition.x > metrics[i].Point.x);
            Assert.Equal(2f, label.localPosition.z, 5);
            Assert.Equal(right ? TextAlignmentOptions.BottomLeft : TextAlignmentOptions.BottomRight, label.GetComponent<TMP_Text>().alignment);
        }
        // texts[i] is taken as point i's label; the extra lines mark points that are not used or
        // not valid.
        var texts = root.GetComponentsInChildren<TMP_Text>().Select(t => t.text).ToArray();
        Assert.Equal("Bias: 0.36°\nPrecision: 0.17°", texts[0]);
        Assert.Equal("Bias: 7.03°\nPrecision: 0.17°\nNOT USED", texts[4]);
        Assert.Equal("Bias: 0.00°\nPrecision: 0.00°\nNOT VALID\nNOT USED", texts[5]);
    }

    [Fact]
    public void CalibrationInfoShowsTheDeviceAndCalibratesOnC()
    {
        Scenes.Build("calibration-info", new string[0]);
        Run("frames 1");
        var console = Find("Canvas/Console").GetComponent<Text>();
        Assert.Contains("Lens config left: X 32.00 mm, Y  0.00 mm", console.text);
        Assert.Contains("Calibration id: 0", console.text);
        Assert.Contains("Enabled eye: TOBII_ENABLED_EYE_BOTH", console.text);
        var camera = Find("Main Camera").transform;
        Assert.Equal(0, camera.childCount);

        // Without gaze the collect fails, and the device's calibration session is stopped.
        Run("key C", "frames 2");
        Assert.True(Logged("Failed to collect data"));
        Assert.Equal(tobii_error_t.TOBII_ERROR_CALIBRATION_NOT_STARTED, Interop.tobii_calibration_stop(Device));

        // A gaze of (0.01, 0, 1) is about 0.57° off ahead; collecting with it leaves the id at 0,
        // which moves to 1 only after S.
        Run("gaze 0.01 0 1", "frames 20", "key C", "frames 2");
        Assert.Contains("Calibration id: 0", console.text);
        Run("key S", "frames 2");
        Assert.Contains("Calibration id: 1", console.text);
        // Three discs now hang under the camera; the third, with the StdDev3 material, sits 0.002
        // further than the point at 2 m.
        Assert.Equal(3, camera.childCount);
        Assert.Equal(new Vector3(0, 0, 2.002f), camera.GetChild(2).localPosition);
        Assert.Equal(0.04f, camera.GetChild(0).localScale.x, 4);  // 2·tan(bias)·2 m, tan(bias) = 0.01
        Assert.Equal("StdDev3", camera.GetChild(2).GetComponent<MeshRenderer>().sharedMaterial.name);
    }

    [Fact]
    public void StartFailsWhileBusyOrWithoutTrackerAndComputeFailsWithoutAUsedPoint()
    {
        var targets = CalibrateCommand.Scene();
        var manager = new ConfigurationManager();
        // A session opened on the device first makes the manager's Start fail as another
        // application's calibration, leaving the outcome at NotStarted.
        Assert.Equal(tobii_error_t.TOBII_ERROR_NO_ERROR, Interop.tobii_calibration_start(Device, tobii_enabled_eye_t.TOBII_ENABLED_EYE_BOTH));
        manager.Start();
        Assert.True(CalibrateCommand.Await(manager, CalibrationState.Failed));
        Assert.True(Logged("Another application is performing a calibration now"));
        Assert.Equal(CalibrationOutcome.NotStarted, manager.Outcome);
        // Closes that session so it does not block the next Start.
        Interop.tobii_calibration_stop(Device);

        // With the tracker disconnected, Start fails and the native error's name is logged.
        TrackerInput.Connected = false;
        manager.ResetState();
        manager.Start();
        Assert.True(CalibrateCommand.Await(manager, CalibrationState.Failed));
        Assert.True(Logged("Error starting calibration: TOBII_ERROR_INVALID_PARAMETER"));

        TrackerInput.Connected = true;
        // Reconnected, Start succeeds straight from the Failed state.
        manager.Start();
        Assert.True(CalibrateCommand.Await(manager, CalibrationState.AwaitingStimulus));
        manager.Collect(targets.GetChild(0));  // no gaze
        Assert.True(CalibrateCommand.Await(manager, CalibrationState.AwaitingStimulus));
        // With no point collected, the state still reaches Succeeded while the outcome is
        // FailedToComputeModel, so a caller has to read Outcome and not just State.
        manager.Compute();
        Assert.True(CalibrateCommand.Await(manager, CalibrationState.Succeeded));
        Assert.Equal(CalibrationOutcome.FailedToComputeModel, manager.Outcome);
        Assert.Empty(ConfigurationManager.GetCalibrationMetrics());
    }

    [Fact]
    public void CollectOnlyWhileAwaitingAndAbortKeepsTheStoredCalibration()
    {
        var targets = CalibrateCommand.Scene();
        var manager = new ConfigurationManager();
        // Collect before Start is refused with a log line; the count of two below is this call
        // plus the one made during Compute.
        manager.Collect(targets.GetChild(0));
        Assert.Equal(CalibrationState.NotStarted, manager.State);

        TrackerInput.GazeDirection = Vector3.forward;
        manager.Start();
        Assert.True(CalibrateCommand.Await(manager, CalibrationState.AwaitingStimulus));
        manager.Collect(targets.GetChild(0));
        Assert.True(CalibrateCommand.Await(manager, CalibrationState.AwaitingStimulus));
        manager.Compute();
        manager.Collect(targets.GetChild(1));  // computing: dropped
        Assert.True(CalibrateCommand.Await(manager, CalibrationState.Succeeded));
        Assert.Equal(2, EngineLoop.LogLines.Count(l => l.Contains("Not ready to collect data")));
        // Only the first target's point, 2 m ahead, is stored.
        Assert.Equal(new Vector3(0, 0, 2), ConfigurationManager.GetCalibrationMetrics().Single().Point);

        manager.Start();
        Assert.True(CalibrateCommand.Await(manager, CalibrationState.AwaitingStimulus));
        manager.Collect(targets.GetChild(1));
        Assert.True(CalibrateCommand.Await(manager, CalibrationState.AwaitingStimulus));
        // Aborting the second session keeps the first calibration: Outcome still reads Succeeded,
        // the single point is unchanged, and the device accepts a fresh session, so none was left
        // open.
        manager.Abort();
        Assert.True(CalibrateCommand.Await(manager, CalibrationState.Aborted));
        Assert.Equal(CalibrationOutcome.Succeeded, manager.Outcome);
        Assert.Equal(new Vector3(0, 0, 2), ConfigurationManager.GetCalibrationMetrics().Single().Point);
        Assert.Equal(tobii_error_t.TOBII_ERROR_NO_ERROR, Interop.tobii_calibration_start(Device, tobii_enabled_eye_t.TOBII_ENABLED_EYE_BOTH));
        Interop.tobii_calibration_stop(Device);

        // ResetState clears both the state and the outcome.
        manager.ResetState();
        Assert.Equal((CalibrationState.NotStarted, CalibrationOutcome.NotStarted), (manager.State, manager.Outcome));
    }

    [Fact]
    public void AbortWhileStartingAndComputeWhileCollectingReachTheWorker()
    {
        var targets = CalibrateCommand.Scene();
        var manager = new ConfigurationManager();
        TrackerInput.GazeDirection = Vector3.forward;
        // Holding the device's lock keeps the worker inside its current device call.
        var device = typeof(TrackerInput).Assembly.GetType("Tobii.StreamEngine.Device")
            .GetField("Gate", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        // Start and Abort are both issued while the worker is held, so Abort lands during
        // starting; stop then returning NOT_STARTED shows the aborted start left no session open.
        lock (device)
        {
            manager.Start();
            manager.Abort();
        }
        Assert.True(CalibrateCommand.Await(manager, CalibrationState.Aborted));
        Assert.Equal(tobii_error_t.TOBII_ERROR_CALIBRATION_NOT_STARTED, Interop.tobii_calibration_stop(Device));

        manager.Start();
        Assert.True(CalibrateCommand.Await(manager, CalibrationState.AwaitingStimulus));
        lock (device)
        {
            manager.Collect(targets.GetChild(0));
            // The pause lets the collect get under way and block on the lock, so Compute is issued
            // while collecting.
            Thread.Sleep(200);
            manager.Compute();
        }
        Assert.True(CalibrateCommand.Await(manager, CalibrationState.Succeeded));
        Assert.Equal(CalibrationOutcome.Succeeded, manager.Outcome);
        Assert.False(Logged("Illegal state transition"));
    }
}
