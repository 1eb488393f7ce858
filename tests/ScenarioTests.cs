/*
 * Checks the scenario scenes and the motion components they use, advancing the engine with Run one
 * batch of frames at a time. The standalone scenario tests build the "scenario" scene with a
 * single scenario name, start it with Space, and check its objects, how it ends and the recording
 * it leaves in Dir. Recording expects exactly one .ocumen file there. The motion tests build
 * objects by hand and measure their positions after set numbers of frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ocumen.Piglet;
using UnityEngine;
using Xunit;

public class ScenarioTests : EngineTest
{
    string Recording() => Directory.GetFiles(Dir, "*.ocumen").Single();

    [Fact]
    public void StandaloneScenarioEndsByItselfAndLeavesGroundTruthInItsOwnFile()
    {
        Scenes.Build("scenario", new[] {"Nystagmus"});
        Run("frames 5");
        var target = Find("Nystagmus Scenario/Nystagmus Target");
        Assert.True(Find("Nystagmus Instructions").activeSelf);
        Assert.False(target.activeSelf);

        // Space hides the instructions and shows the target, which then sweeps.
        Run("key Space", "frames 152");
        Assert.False(Find("Nystagmus Instructions").activeSelf);
        Assert.True(target.activeSelf);
        Assert.Equal(0.25f, target.transform.localPosition.x, 2); // 2.5 s into the 4 s sweep from -1 to 1

        // Five seconds of ticks, then the run stops its recording: the file no longer grows.
        Run("frames 160");
        // Comparing the file size across 30 more frames shows that the recording has stopped.
        var size = new FileInfo(Recording()).Length;
        Run("frames 30");
        Assert.Equal(size, new FileInfo(Recording()).Length);

        // Ground truth is stored under the NystagmusScenario class, keyed by the target's collider
        // instance ID and user 1.
        var colliderId = target.GetComponent<Collider>().GetInstanceID();
        using var connector = WorldConnector.FromFile(Recording());
        using var reader = WorldReader.FromConnector(connector.Context);
        reader.GenericDescriptor("NystagmusScenario", "GroundTruth", InstanceID.From(colliderId), 1, out var track);
        // The range from 0 to long.MaxValue covers the whole track. The count is read first so the
        // time and value arrays can be sized.
        SystemTimestamp first = SystemTimestamp.From(0), last = SystemTimestamp.From(long.MaxValue);
        reader.GenericCount(track, first, last, out var count);
        // Five seconds of samples give 300, or 301 when both ends are sampled. Every value is 3,
        // and the first and last times are 5 s apart.
        Assert.InRange(count, 300u, 301u);
        var times = new SystemTimestamp[count];
        var values = new float[count];
        unsafe
        {
            // The value array is pinned for the native copy, which fills the times and the values
            // side by side.
            fixed (float* data = values) reader.GenericData(track, first, last, times, (IntPtr) data);
        }
        Assert.All(values, v => Assert.Equal(3f, v));
        Assert.Equal(5.0, (times[count - 1].x0 - times[0].x0) / 1e6, 1);
    }

    [Fact]
    public void RandomStaticObjectsHighlightsTheFirstTargetsInTurnAndEnds()
    {
        Scenes.Build("scenario", new[] {"RandomStaticObjects"});
        Run("key Space", "frames 2");
        // Each of the 20 focusable objects is checked through its renderer's shared material,
        // whose name is "Target" while it is highlighted.
        var objects = Find("RandomStaticObjects Scenario").GetComponentsInChildren<RecordFocusableEntity>()
            .Select(x => x.GetComponent<MeshRenderer>()).ToArray();
        Assert.Equal(20, objects.Length);
        string[] Highlighted() => objects.Select(r => r.sharedMaterial.name).ToArray();

        Run("frames 90");
        // After 90 frames only object 0 is highlighted, and after 180 more only object 1.
        Assert.Equal(new[] {0}, Enumerable.Range(0, 20).Where(i => Highlighted()[i] == "Target"));
        Run("frames 180");
        Assert.Equal(new[] {1}, Enumerable.Range(0, 20).Where(i => Highlighted()[i] == "Target"));

        // Five targets of three seconds: the last stays highlighted and the sixth never is.
        Run("frames 660");
        Assert.Equal(new[] {4}, Enumerable.Range(0, 20).Where(i => Highlighted()[i] == "Target"));
        // Comparing the file size across 30 more frames shows that the scenario has ended its
        // recording.
        var size = new FileInfo(Recording()).Length;
        Run("frames 30");
        Assert.Equal(size, new FileInfo(Recording()).Length);
    }

    [Fact]
    public void MoveAlongPathLegsLastTheirAngleOverTheStartPointsSpeedWithOneSecondRests()
    {
        var camera = new GameObject("Main Camera") {tag = "MainCamera"};
        camera.AddComponent<Camera>();
        var move = GameObject.CreatePrimitive(PrimitiveType.Sphere).AddComponent<MoveAlongPath>();
        // Gives a point 10 units from the origin at the given yaw, so each leg between waypoints
        // spans 20 degrees.
        Vector3 At(float deg) => new Vector3(Mathf.Sin(deg * Mathf.Deg2Rad), 0, Mathf.Cos(deg * Mathf.Deg2Rad)) * 10;
        // 20 degrees at 10 deg/s: 2 s out; 20 degrees at 40 deg/s: 0.5 s back.
        move.SetWayPoints(new List<WayPoint>
        {
            new WayPoint {Position = At(0), AngularSpeedDeg = 10}, new WayPoint {Position = At(20), AngularSpeedDeg = 40},
            new WayPoint {Position = At(0)}
        });
        move.Move();
        float Off(Vector3 p) => (move.transform.position - p).magnitude;

        Run("frames 55");
        // After 55 frames the object is still at the first point, inside its rest before the first
        // leg.
        Assert.Equal(0f, Off(At(0)), 3);
        Run("frames 65"); // 2 s: halfway through the leg, eased to three quarters
        Assert.InRange(Off(Vector3.Lerp(At(0), At(20), 0.75f)), 0f, 0.05f);
        Run("frames 90"); // 3.5 s: resting at the second point
        Assert.InRange(Off(At(20)), 0f, 0.01f);
        // After 54 more frames the return leg is still running; 12 further frames end it back at
        // the first point.
        Run("frames 54");
        Assert.True(move.Running);
        Run("frames 12"); // 4.6 s
        Assert.False(move.Running);
        Assert.InRange(Off(At(0)), 0f, 0.01f);
    }

    [Fact]
    public void MoveRandomlyWandersWithinItsRadiusAroundWhereItStartsUnderItsParent()
    {
        // The parent is moved and turned, so measuring localPosition checks that the wandering
        // stays around the start in the parent's own space.
        var parent = new GameObject("Rig").transform;
        parent.position = new Vector3(10, 0, 0);
        parent.rotation = Quaternion.Euler(0, 90, 0);
        var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
        cube.transform.SetParent(parent, false);
        cube.transform.localPosition = new Vector3(1.5f, 0, 4);
        cube.AddComponent<MoveObject>();
        cube.AddComponent<MoveRandomly>();
        var offsets = new List<float>();
        for (var i = 0; i < 600; i++)
        {
            Run("frames 1");
            offsets.Add((cube.transform.localPosition - new Vector3(1.5f, 0, 4)).magnitude);
        }
        // All 600 offsets stay within the radius of 2 plus a small tolerance, and at least one
        // exceeds 0.1, so the cube does move.
        Assert.All(offsets, d => Assert.InRange(d, 0f, 2.001f));
        Assert.True(offsets.Max() > 0.1f);
    }
}
