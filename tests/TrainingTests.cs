/*
 * Checks the training operator scene: its list of scenarios, the toggles saved between launches,
 * dry runs and recordings of the enabled scenarios, and the ground truth several scenarios write.
 * StartTraining builds the scene and switches on the named rows. NextScenario then runs frames
 * until a loaded scenario shows its instructions, and Space starts it. Sample records a probe
 * value each frame, and GroundTruth reads one generic track back from a recording.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ocumen.Piglet;
using Tobii.Focus.Training;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class TrainingTests : EngineTest
{
    const string Rows = "OperationsView/Content/Scenarios/Viewport/Content";

    /// <summary>
    /// Twenty frames let the scene fill its scenario rows before the toggles are switched.
    /// </summary>
    static void StartTraining(params string[] enabled)
    {
        Scenes.Build("training", new string[0]);
        Run("frames 20");
        foreach (var name in enabled) Run($"toggle {Rows}/{name} on");
    }

    /// <summary>
    /// Idle is read from whether the Dry Run button is active, the state checked before and after
    /// each operation.
    /// </summary>
    static bool Idle => Find("OperationsView/Content/Dry Run").activeSelf;

    /// <summary>
    /// The running scenario is the second loaded scene; when only the operator scene is loaded,
    /// this gives the default Scene.
    /// </summary>
    static Scene ScenarioScene => SceneManager.sceneCount > 1 ? SceneManager.GetSceneAt(1) : default;

    /// <summary>
    /// Runs frames until a scenario other than <paramref name="after"/> waits at its instructions
    /// (its name), or the operation is over (null).
    /// </summary>
    static string NextScenario(string after = null)
    {
        // Runs at most 3000 frames. The after name skips the previous scenario while its
        // instructions are still showing.
        for (var i = 0; i < 3000 && !Idle; i++)
        {
            Run("frames 1");
            // Scenario scene names end in " Scenario"; removing that suffix gives the prefix of
            // the matching instructions object.
            var name = ScenarioScene.name?.Replace(" Scenario", "");
            if (name != after && ScenarioScene.GetRootGameObjects().Any(r => r.name == name + " Instructions" && r.activeSelf))
                return name;
        }
        return null;
    }

    static List<T> Sample<T>(int frames, Func<T> probe)
    {
        var values = new List<T>();
        for (var i = 0; i < frames; i++)
        {
            Run("frames 1");
            values.Add(probe());
        }
        return values;
    }

    /// <summary>
    /// The ground-truth track of one scenario class and collider: sample times (s) and values.
    /// </summary>
    static unsafe (double time, float value)[] GroundTruth(string file, string cls, int colliderId)
    {
        using var connector = WorldConnector.FromFile(file);
        using var reader = WorldReader.FromConnector(connector.Context);
        reader.GenericDescriptor(cls, "GroundTruth", InstanceID.From(colliderId), 1, out var track);
        SystemTimestamp first = SystemTimestamp.From(0), last = SystemTimestamp.From(long.MaxValue);
        reader.GenericCount(track, first, last, out var count);
        var times = new SystemTimestamp[count];
        var values = new float[count];
        fixed (float* data = values) reader.GenericData(track, first, last, times, (IntPtr) data);
        // Timestamps are converted from microseconds to seconds by dividing by 1e6.
        return times.Select((t, i) => (t.Value / 1e6, values[i])).ToArray();
    }

    [Fact]
    public void OperatorRunsEnabledScenariosInSeededOrderRecordsOneFileAndAborts()
    {
        // All seven rows are listed alphabetically, and three of them are switched on.
        StartTraining("Saccade", "SmoothPursuit", "VeryShort");
        Assert.Equal(new[] {"Blink", "ComplexMeshes", "Nystagmus", "RandomStaticObjects", "Saccade", "SmoothPursuit", "VeryShort"},
            Find(Rows).GetComponentsInChildren<Text>().Select(t => t.text));

        Run("click OperationsView/Content/Dry Run");
        Assert.False(Find("Instructions").activeSelf);
        Assert.True(Find("OperationsView/Content/Abort").activeSelf);
        var order = new List<string>();
        // Each scenario waits 30 frames at its instructions and then starts on Space. The run
        // order, VeryShort, Saccade, SmoothPursuit, differs from the alphabetical list.
        for (var name = NextScenario(); name != null; name = NextScenario(name))
        {
            order.Add(name);
            Run("frames 30");
            Assert.True(Find(name + " Instructions").activeSelf);
            Run("key Space");
        }
        Assert.Equal(new[] {"VeryShort", "Saccade", "SmoothPursuit"}, order);
        Assert.True(Find("Instructions").activeSelf);
        Assert.False(Find("OperationsView/Content/Abort").activeSelf);
        Assert.Equal(1, SceneManager.sceneCount);
        // The toggles survive the run, and a dry run writes no recording.
        Assert.Equal(new[] {false, false, false, false, true, true, true},
            Find(Rows).GetComponentsInChildren<Toggle>().Select(t => t.isOn));
        Assert.False(Directory.EnumerateFiles(Dir, "*.ocumen").Any());

        Run("click OperationsView/Content/Record One");
        var first = NextScenario();
        Run("key Space");
        var start = Time.time;
        // The recorded run starts with VeryShort, which lasts at least 14 s, and then moves on to
        // SmoothPursuit.
        var second = NextScenario(first);
        Assert.Equal(("VeryShort", "SmoothPursuit"), (first, second));
        Assert.True(Time.time - start >= 14);
        var target = Find("SmoothPursuit Scenario/Target").GetComponent<Collider>().GetInstanceID();
        // Aborting 60 frames into SmoothPursuit returns to idle, unloads the scenario scene and
        // leaves a single file.
        Run("key Space", "frames 60", "click OperationsView/Content/Abort", "frames 3");
        Assert.True(Idle);
        Assert.Equal(1, SceneManager.sceneCount);
        var truth = GroundTruth(Assert.Single(Directory.EnumerateFiles(Dir, "*.ocumen")), "SmoothPursuitScenario", target);
        // The target's ground truth is 2 throughout, with 55 to 60 samples for the 60 frames,
        // allowing a few missing at the edges.
        Assert.InRange(truth.Length, 55, 60);
        Assert.All(truth, s => Assert.Equal(2f, s.value));
    }

    [Fact]
    public void ASceneKeyWithoutScenarioInItsNameStopsTheListing()
    {
        Scenes.Build("training", new string[0]);
        // A second scene key without "Scenario" in its name is put into the private scenarioScenes
        // field. The listing then logs an exception and shows no rows at all, not even Blink's.
        EngineLoop.RegisterScene("Assets/Scenes/Lobby.unity", () => { });
        typeof(TrainingManager).GetField("scenarioScenes", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .SetValue(Find("TrainingManager").GetComponent<TrainingManager>(),
                new[] {new AssetReference("Assets/Scenes/Scenarios/Blink Scenario.unity"), new AssetReference("Assets/Scenes/Lobby.unity")});
        Run("frames 20");
        Assert.Equal(0, Find(Rows).transform.childCount);
        Assert.True(Logged("[Exception]"));
    }

    [Fact]
    public void TogglesAreSavedPerScenarioAndRestoredOnTheNextLaunch()
    {
        StartTraining("Blink", "VeryShort");
        Run($"toggle {Rows}/Blink off");

        // Reset stands in for a relaunch. Only VeryShort comes back on, because Blink was switched
        // off after being on, so each row keeps its own saved state.
        EngineLoop.Reset();
        StartTraining();
        Assert.Equal(new[] {false, false, false, false, false, false, true},
            Find(Rows).GetComponentsInChildren<Toggle>().Select(t => t.isOn));
    }

    [Fact]
    public void BlinkWindowsFlashTheTargetZeroTheGroundTruthAndCloseOnTheUsersBlink()
    {
        StartTraining("Blink");
        Run("click OperationsView/Content/Record One");
        NextScenario();
        var target = Find("Blink Scenario/Target");
        var id = target.GetComponent<Collider>().GetInstanceID();
        Run("key Space", "frames 180", "blink on", "frames 10", "blink off");
        // The material name is sampled for 530 frames, covering most of the flashing.
        var flashes = Sample(530, () => target.GetComponent<Renderer>().sharedMaterial.name);
        Run("frames 10", "blink on", "frames 10", "blink off");
        while (!Idle) Run("frames 60");

        // A run of flashes starts where the "Blink" material follows another one. The 60 Blink
        // frames are split into runs of 1 to 6 frames each.
        var blinkRuns = flashes.Select((m, i) => (m, i)).Where(x => x.m == "Blink" && flashes[x.i - 1] != "Blink")
            .Select(x => flashes.Skip(x.i).TakeWhile(m => m == "Blink").Count());
        Assert.Equal(60, flashes.Count(m => m == "Blink"));
        Assert.All(blinkRuns, n => Assert.InRange(n, 1, 6));
        var truth = GroundTruth(Assert.Single(Directory.EnumerateFiles(Dir, "*.ocumen")), "BlinkScenario", id);
        // A window starts where a zero follows a nonzero value. Its time is rounded to 0.1 s from
        // the first sample, and its length is the number of consecutive zeros.
        var windows = truth.Where((s, i) => s.value == 0 && truth[i - 1].value != 0)
            .Select(s => (Math.Round(s.time - truth[0].time, 1), truth.SkipWhile(x => x.time < s.time).TakeWhile(x => x.value == 0).Count()))
            .ToArray();
        // The windows at 6 s and 18 s last the full 120 samples, while the one at 12 s is cut to 1
        // to 30 samples, the one that coincides with the second simulated blink.
        Assert.Equal((6.0, 120), windows[0]);
        Assert.Equal(12.0, windows[1].Item1);
        Assert.InRange(windows[1].Item2, 1, 30);
        Assert.Equal((18.0, 120), windows[2]);
    }

    [Fact]
    public void SaccadeShowsOneTargetAtATimeAlternatingEveryIntervalAndFollowsTheHead()
    {
        StartTraining("Saccade");
        Run("click OperationsView/Content/Record One");
        NextScenario();
        var ids = new[] {1, 2}.Select(n => Find($"Saccade Scenario/Target {n}").GetComponent<Collider>().GetInstanceID()).ToArray();
        // Moving the rig to x = 1 before the start shows the scenario following the head: its x is
        // 1 at frame 60.
        Find("Camera Rig").transform.position = new Vector3(1, 0, 0);
        Run("key Space");
        var shown = Sample(600, () => (Find("Saccade Scenario/Target 1").activeSelf, Find("Saccade Scenario/Target 2").activeSelf,
            Find("Saccade Scenario").transform.position.x));
        // After the first 2 frames exactly one target is active. Frames 60, 180 and on to 540 fall
        // in the middle of successive 120-frame slices, alternating targets 1 and 2.
        Assert.All(shown.Skip(2), s => Assert.NotEqual(s.Item1, s.Item2));
        Assert.Equal(new[] {true, false, true, false, true}, new[] {60, 180, 300, 420, 540}.Select(f => shown[f].Item1));
        Assert.Equal(1f, shown[60].Item3);
        Run("frames 5");
        Assert.True(Idle);
        // Ground truth names the target shown: target 1 in three slices of two seconds, target 2 in two.
        var file = Assert.Single(Directory.EnumerateFiles(Dir, "*.ocumen"));
        // Three slices for target 1 give about 360 samples and two for target 2 give about 240,
        // with a few samples of slack at the slice edges.
        Assert.InRange(GroundTruth(file, "SaccadeScenario", ids[0]).Length, 355, 362);
        Assert.InRange(GroundTruth(file, "SaccadeScenario", ids[1]).Length, 235, 242);
    }

    [Fact]
    public void VeryShortHighlightsEachBoxOnceInSeededOrderInEqualSlices()
    {
        StartTraining("VeryShort");
        Run("click OperationsView/Content/Dry Run");
        NextScenario();
        Run("key Space");
        var boxes = Enumerable.Range(0, 7).Select(i => Find("VeryShort Scenario/Box " + i).GetComponent<Renderer>()).ToArray();
        // Each sampled frame gives the indices of the highlighted boxes as a string, and slices
        // keeps only the frames where that string changes, so the order reads one entry per
        // change.
        var lit = Sample(840, () => string.Join("", Enumerable.Range(0, 7).Where(i => boxes[i].sharedMaterial.name == "Target")));
        var slices = lit.Where((x, i) => i == 0 || lit[i - 1] != x).ToArray();
        Assert.Equal(new[] {"", "0", "3", "4", "6", "5", "1", "2"}, slices);
        // The five boxes after the initial blank and box 0, namely 3, 4, 6, 5 and 1, each stay lit
        // for exactly 120 frames.
        Assert.All(slices.Skip(2).Take(5), s => Assert.Equal(120, lit.Count(x => x == s)));
        Run("frames 10");
        Assert.True(Idle);
    }
}
