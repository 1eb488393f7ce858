/*
 * Records a running scene to files and streams, then reads the recordings back. The scene tests
 * build the "recording" scene with Scenes.Build, drive frames and input through Run, and then
 * either match the text report of ReadCommand or open the file with the nested Recording helper.
 * That helper asks the reader for the latest collider geometries, poses and lifetimes of user 1
 * within a time range. Other tests write files directly with WorldWriter, check interop value
 * types such as InstanceID, options and matrices, and turn engine colliders into recorded shapes
 * with GeometryHelper. All files go into the Dir directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Ocumen.Piglet;
using Tobii.Ocumen.Recording;
using Tobii.XR;
using Tobii.XR.Common;
using UnityEngine;
using Xunit;

public class RecordingTests : EngineTest
{
    /// <summary>
    /// Gathers ReadCommand's report for one or more recordings into a string and ignores its return
    /// code; tests that need the code call Run directly.
    /// </summary>
    static string Read(params string[] args)
    {
        var output = new StringWriter();
        ReadCommand.Run(args, output);
        return output.ToString();
    }

    /// <summary>
    /// A recording file opened for queries of user 1 over a time range.
    /// </summary>
    sealed class Recording : IDisposable
    {
        /// <summary>
        /// The connector owns the open file and the reader is built from its context, which is why
        /// Dispose releases the reader first and the connector after it.
        /// </summary>
        readonly WorldConnector _connector;
        public readonly WorldReader Reader;
        public readonly long First, Last;

        /// <summary>
        /// First and Last come from the recording information and bound the ranges the tests query.
        /// </summary>
        public Recording(string file)
        {
            _connector = WorldConnector.FromFile(file);
            Reader = WorldReader.FromConnector(_connector.Context);
            Reader.RecordingInformation(out var info);
            (First, Last) = (info.first.Value, info.last.Value);
        }

        /// <summary>
        /// Both ends of the range are inclusive and the user is always 1.
        /// </summary>
        static UserInTimeRange Range(long from, long to) =>
            new UserInTimeRange { user_id = 1, first_inclusive = SystemTimestamp.From(from), last_inclusive = SystemTimestamp.From(to) };

        /// <summary>
        /// The reader returns results through a callback; the lambda copies what it receives into
        /// an array, and null comes back if the callback is never called.
        /// </summary>
        public ColliderGeometry[] Geometries(long from, long to)
        {
            ColliderGeometry[] found = null;
            Reader.LatestColliderGeometriesFor(Range(from, to), (s, _) => found = s.ToArray(), IntPtr.Zero);
            return found;
        }

        public ColliderPose[] Poses(long from, long to)
        {
            ColliderPose[] found = null;
            Reader.LatestColliderPosesFor(Range(from, to), (s, _) => found = s.ToArray(), IntPtr.Zero);
            return found;
        }

        public InstanceLifetime[] Lifetimes(long from, long to)
        {
            InstanceLifetime[] found = null;
            Reader.LatestInstanceLifetimeFor(Range(from, to), (s, _) => found = s.ToArray(), IntPtr.Zero);
            return found;
        }

        public void Dispose()
        {
            Reader.Dispose();
            _connector.Dispose();
        }
    }

    /// <summary>
    /// Recorded IDs are the engine instance ID of the Collider component, not of its game object,
    /// so the lookup goes through GetComponent&lt;Collider&gt;.
    /// </summary>
    static InstanceID ColliderId(string path) => InstanceID.From(Find(path).GetComponent<Collider>().GetInstanceID());

    [Fact]
    public void RecordingSceneFileHoldsFramesHeadPosesGazeGeometriesOnceAndMovingPoses()
    {
        // The scene takes Dir as its argument, so the file is written there. Running 120 frames
        // records 119 frame numbers, 2 to 120.
        Scenes.Build("recording", new[] { Dir });
        var (sphere, off) = (ColliderId("Sphere"), ColliderId("Switched Off"));
        Run("gaze 0.1 0 1", "frames 120");
        EngineLoop.Quit();

        var file = Directory.GetFiles(Dir).Single();
        // The file name is the start time to the second, in the form yyyy-MM-dd_HH-mm-ss, followed
        // by .ocumen.
        Assert.Matches(@"/\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d\.ocumen$", file);
        var text = Read(file);
        Assert.Contains("tracks HeadPose, FrameNumbers, AdvancedGaze, Objects, Colliders", text);
        Assert.Contains("frame numbers: 119, 2 to 120", text);
        Assert.Contains("headset poses: 119, camera first at (0, 0, 0) facing (0, 0, 1)", text);
        Assert.Contains("-> (0.1, 0, 0.995), pupil 3.5 mm", text);
        Assert.Contains("Sphere center (0, 0, 0) size (1, 1, 1)", text);
        Assert.Contains("AABB center (0, 0.5, 0) size (1, 1, 1)", text);

        // Geometries are written only once: the full range finds 4 and a range starting at the
        // middle finds none. Poses in the first half cover 5 colliders, but only the Sphere gets
        // new poses in the second half, and Switched Off appears among the lifetimes as disabled.
        using var recording = new Recording(file);
        var middle = (recording.First + recording.Last) / 2;
        Assert.Equal(4, recording.Geometries(recording.First, recording.Last).Length);
        Assert.Empty(recording.Geometries(middle, recording.Last));
        Assert.Equal(5, recording.Poses(recording.First, middle).Length);
        Assert.Equal(new[] { sphere }, recording.Poses(middle, recording.Last).Select(p => p.collider_id));
        Assert.Equal(new[] { (off, false) }, recording.Lifetimes(recording.First, recording.Last).Select(l => (l.instance_id, l.enabled)));
    }

    [Fact]
    public void SpaceStopsTheRecordingTheNextPressStartsANewFileAndPauseFlushes()
    {
        Scenes.Build("recording", new[] { Dir });
        var manager = Find("Recording").GetComponent<TobiiRecordingManager>();
        // Space stops the recording. Starting again with Joystick1Button0 must open a second file,
        // and that file needs a different name at one-second resolution.
        Run("frames 30", "key Space", "frames 2");
        Assert.False(manager.IsRecording);
        var first = Directory.GetFiles(Dir).Single();
        // Files are named to the second: the next start must fall in another second.
        while (DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") == Path.GetFileNameWithoutExtension(first)) Thread.Sleep(20);

        // Pausing the application while recording flushes the file without stopping it; the two
        // log messages show that the flush happened.
        Run("key Joystick1Button0", "frames 30", "pause on", "frames 1");
        Assert.True(manager.IsRecording);
        Assert.True(Logged("Flushing recording due to application pause"));
        Assert.True(Logged("flushed ("));
        var second = Directory.GetFiles(Dir).Single(f => f != first);
        Assert.Contains("frame numbers: 29, 2 to 30", Read(first));
        // The second file stands on its own: it holds its own frame numbers and its own copy of
        // all 4 collider geometries.
        var text = Read(second);
        Assert.Contains("frame numbers: 29, 34 to 62", text);
        Assert.Contains("collider geometries: 4", text);
    }

    [Fact]
    public void StreamedRecordingArrivesWhileTheSceneRunsAndLeavesAMirrorThatReadsLikeAFile()
    {
        // Binding port 0 and then stopping the listener picks a loopback port that is free at that
        // moment; the scene and the reader then both use that address.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var address = $"127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        var mirror = Path.Combine(Dir, "mirror", "copy.ocumen");
        Scenes.Build("recording", new[] { address, "stream" });
        Run("frames 10");

        var output = new StringWriter();
        // The reader runs on a worker thread, while the main thread keeps running frames and the
        // reader writes what arrives to the mirror path.
        var reading = Task.Run(() => ReadCommand.Run(new[] { address, mirror, "1" }, output));
        // Frames run in steps of 5 until the mirror is larger than 5000 bytes or 100 rounds have
        // passed. A stalled stream therefore fails the assertion below instead of hanging.
        for (var i = 0; i < 100 && !(File.Exists(mirror) && new FileInfo(mirror).Length > 5000); i++)
        {
            Run("frames 5");
            Thread.Sleep(20);
        }
        Assert.True(new FileInfo(mirror).Length > 5000);
        // The frame count is read just before quitting. Frame 1 is missing from a stream just as
        // it is from a file, so both totals are frames - 1. The call to Result waits for the
        // reader task to finish.
        var frames = Time.frameCount;
        EngineLoop.Quit();

        Assert.Equal(0, reading.Result);
        Assert.Contains($"arrived {frames - 1} frame numbers, {frames - 1} headset poses", output.ToString());
        Assert.Contains($"frame numbers: {frames - 1}, 2 to {frames}", Read(mirror));
        // GetFiles looks only at the top of Dir, so the mirror in its subfolder is not counted;
        // streaming writes no file of its own there.
        Assert.Empty(Directory.GetFiles(Dir));
    }

    [Fact]
    public void ReadShowsFilesTogetherWithImagesAndVideoAndRefusesAMissingFile()
    {
        // File a holds one 2x2 eye image of user 1 and file b holds three video frames of user 2;
        // ReadCommand reads the two together as a single recording.
        string a = Path.Combine(Dir, "a.ocumen"), b = Path.Combine(Dir, "b.ocumen");
        using (var writer = WorldWriter.FromUri(a))
        {
            var at = new UserAtTime { user_id = 1, time = SystemTimestamp.From(100) };
            var image = new ImageDescriptor
            {
                track = (byte)ImageTrack.EyeImages, format = ImageFormat.RawMonochromeU8,
                dimensions = new FrameDimension { width = 2, height = 2 }, image_data_length = 4
            };
            writer.Image(at, ref image, new byte[] { 1, 2, 3, 4 });
        }
        using (var writer = WorldWriter.FromUri(b))
            foreach (var (type, id, time, size) in new[] { (FrameType.Init, 0u, 150L, 3), (FrameType.KeyFrame, 1u, 200L, 10), (FrameType.DependsOnPrior, 2u, 300L, 5) })
            {
                var frame = new VideoFrameDescriptor
                {
                    track = VideoTrack.RenderedGame, format = VideoFormat.CommonVideoH264v1, dimensions = new FrameDimension { width = 4, height = 3 },
                    common_meta = new FrameMeta { frame_type = type, frame_id = id, rendered_time = time }
                };
                writer.VideoFrame(2, ref frame, new byte[size]);
            }

        var text = Read(a, b);
        Assert.Contains("reading 2 files as one recording", text);
        Assert.Contains("users: 1, 2", text);
        Assert.Contains("format 0.2.1 (20231020): compatible", text);
        Assert.Contains("latest EyeImages image: 2x2 RawMonochromeU8, 4 bytes, first 1 2 3 4", text);
        Assert.Contains("frame 2 (DependsOnPrior, CommonVideoH264v1 4x3, 5 bytes) rendered at 300 µs; decoding it takes 2 frames (15 bytes) after a 3 byte init packet", text);

        var missing = new StringWriter();
        // If any listed file cannot be opened, Run returns 1 and prints the library error.
        Assert.Equal(1, ReadCommand.Run(new[] { a, Path.Combine(Dir, "missing.ocumen") }, missing));
        Assert.Contains("library error: cannot open recording", missing.ToString());
    }

    [Fact]
    public unsafe void GenericTrackValuesReadBackWithTheirTimesUnderClassPropertyEntityAndUser()
    {
        var file = Path.Combine(Dir, "generic.ocumen");
        // Each sample is one F32 value. Asking again for a descriptor with the same class,
        // property, entity and user returns an equal descriptor.
        var request = new DescriptorRequestFFI { cls = "Saccade", prop = "GroundTruth", entity_id = 7, user = 1, len = 1, well_known_type = WellKnownType.F32 };
        using (var writer = WorldWriter.FromUri(file))
        {
            writer.GenericDescriptor(request, out var descriptor);
            var values = new[] { 1f, 0.5f, 0f };
            // The array is pinned so the writer can read it through a raw pointer; the three
            // timestamps pair with the three floats.
            fixed (float* p = values)
                writer.GenericData(descriptor, new[] { SystemTimestamp.From(10), SystemTimestamp.From(20), SystemTimestamp.From(30) }, (IntPtr)p);
            writer.GenericDescriptor(request, out var again);
            Assert.Equal(descriptor, again);
        }

        Assert.Contains("Saccade.GroundTruth of entity 7 (F32, 4 bytes a sample): 3 samples, 1 at 10 µs to 0 at 30 µs", Read(file));
        using var recording = new Recording(file);
        recording.Reader.GenericDescriptor("Saccade", "GroundTruth", InstanceID.From(7), 1, out var read);
        // The count from 20 to 30 finds the samples at 20 and 30, so both ends are included and
        // the result is 2.
        recording.Reader.GenericCount(read, SystemTimestamp.From(20), SystemTimestamp.From(30), out var count);
        Assert.Equal(2u, count);
        // An entity that has no track makes GenericDescriptor throw instead of returning an empty
        // descriptor.
        Assert.Throws<InteropException<Error>>(() => recording.Reader.GenericDescriptor("Saccade", "GroundTruth", InstanceID.From(8), 1, out _));
    }

    [Fact]
    public void LibraryMessagesReachTheEngineLogAtTheirLevel()
    {
        // A plain file named "a file" blocks any folder beneath it, so creating the second
        // recording inside it fails.
        var blocked = Path.Combine(Dir, "a file");
        File.WriteAllText(blocked, "");
        Scenes.Build("recording", new[] { Dir });
        Run("frames 1");
        // Library messages reach the engine log with a level prefix and their source file: Log for
        // the normal open, and Error for the failed create below.
        Assert.Contains(EngineLoop.LogLines, l => l.StartsWith("[Log] ocumen_piglet.cpp:") && l.Contains("writer opened: recording to file"));

        Find("Recording").GetComponent<TobiiRecordingManager>().recordingPath = Path.Combine(blocked, "folder");
        // The new path is used only at the next start: the first Space stops the running recording
        // and the second tries the blocked folder.
        Run("key Space", "frames 2", "key Space", "frames 2");
        Assert.Contains(EngineLoop.LogLines, l => l.StartsWith("[Error] ocumen_piglet.cpp:") && l.Contains("cannot create recording"));
    }

    [Fact]
    public void InstanceIdsOptionsBoolsAndMatricesKeepTheirNativeMeaning()
    {
        // InstanceID compares as an unsigned 64-bit value, so -1 becomes 18446744073709551615, the
        // largest value, and sorts after 5.
        Assert.True(InstanceID.From(-1).CompareTo(InstanceID.From(5)) > 0);
        Assert.True(InstanceID.From(3).CompareTo(InstanceID.From(5)) < 0);
        Assert.Equal("18446744073709551615", InstanceID.From(-1).ToString());
        Assert.Null(Optionf32.FromNullable(null).ToNullable());
        Assert.Equal(2.5f, Optionf32.FromNullable(2.5f).ToNullable());
        Assert.Equal(7u, Optionu32.FromNullable(7).ToNullable());
        Assert.True(new Bool(true).Is && Bool.True.Is && !Bool.False.Is && !new Bool(false).Is);

        // Matrix4f32 is stored column by column: m12 to m15 form the last column, which is the
        // translation (1, 2, 3, 1). A 90-degree turn about y puts -sin = -1 at m2 (column 0, row
        // 2) and sin = 1 at m8 (column 2, row 0).
        var m = Matrix4f32.From(Matrix4x4.TRS(new Vector3(1, 2, 3), Quaternion.Euler(0, 90, 0), Vector3.one));
        Assert.Equal((1f, 2f, 3f, 1f), (m.m12, m.m13, m.m14, m.m15));
        Assert.Equal(-1f, m.m2, 3);
        Assert.Equal(1f, m.m8, 3);
    }

    /// <summary>
    /// A collider type that GeometryHelper does not convert, used to reach its unsupported branch.
    /// </summary>
    class WheelCollider : Collider
    {
        protected override Bounds WorldBounds(Matrix4x4 localToWorld) => new Bounds();
    }

    [Fact]
    public void GeometryIsEachColliderKindsShapeInLocalSpace()
    {
        var go = new GameObject("Shapes");
        (SimpleShape, Vector3, Vector3) Geometry(Collider c)
        {
            Assert.True(GeometryHelper.TryGetGeometryFrom(c, out var g));
            return (g.shape, g.points0.ToUnity(), g.points1.ToUnity());
        }
        var box = go.AddComponent<BoxCollider>();
        (box.center, box.size) = (new Vector3(0, 1, 0), new Vector3(1, 2, 3));
        Assert.Equal((SimpleShape.AABB, new Vector3(0, 1, 0), new Vector3(1, 2, 3)), Geometry(box));
        var sphere = go.AddComponent<SphereCollider>();
        // A sphere of radius 0.25 is recorded with its diameter, 0.5, on every axis.
        sphere.radius = 0.25f;
        Assert.Equal((SimpleShape.Sphere, Vector3.zero, new Vector3(0.5f, 0.5f, 0.5f)), Geometry(sphere));
        var capsule = go.AddComponent<CapsuleCollider>();
        (capsule.radius, capsule.height, capsule.direction) = (0.5f, 3, 0);
        Assert.Equal((SimpleShape.AABB, Vector3.zero, new Vector3(3, 1, 1)), Geometry(capsule));
        capsule.direction = 2;
        Assert.Equal(new Vector3(1, 1, 3), Geometry(capsule).Item3);
        capsule.direction = 3;
        Assert.Throws<Exception>(() => Geometry(capsule));
        var mesh = go.AddComponent<MeshCollider>();
        // A mesh is recorded by the bounds of its vertices: x from 0 to 2, y from 0 to 1 and z
        // from 0 to 1 give center (1, 0.5, 0.5) and size (2, 1, 1).
        mesh.sharedMesh = new Mesh { vertices = new[] { Vector3.zero, new Vector3(2, 1, 0), new Vector3(0, 0, 1) }, triangles = new[] { 0, 1, 2 } };
        Assert.Equal((SimpleShape.AABB, new Vector3(1, 0.5f, 0.5f), new Vector3(2, 1, 1)), Geometry(mesh));
        Assert.False(GeometryHelper.TryGetGeometryFrom(go.AddComponent<WheelCollider>(), out _));
        Assert.True(Logged("No support for type WheelCollider used by Shapes"));
    }

    [Fact]
    public void ColliderRecorderSkipsARendererlessColliderOnceAndReportsAnInactiveOneEveryFrame()
    {
        Scenes.Build("recording", new[] { Dir });
        var (box, id) = (Find("Box"), ColliderId("Box"));
        Run("frames 10");
        box.SetActive(false);
        Run("frames 10");
        // This timestamp is taken 10 frames after the Box was deactivated. A disabled lifetime
        // must appear within the next 20000 µs, and the full range must also hold an enabled one
        // from after the Box was reactivated.
        var inactive = TobiiXR.Advanced.GetSystemTimestamp();
        Run("frames 10");
        box.SetActive(true);
        Run("frames 10");
        EngineLoop.Quit();

        // The Trigger Zone has no renderer and is logged exactly once over all 40 frames.
        Assert.Single(EngineLoop.LogLines, l => l.Contains("Ignoring collider Trigger Zone because it has no renderer"));
        using var recording = new Recording(Directory.GetFiles(Dir).Single());
        Assert.Contains((id, false), recording.Lifetimes(inactive, inactive + 20000).Select(l => (l.instance_id, l.enabled)));
        Assert.Contains((id, true), recording.Lifetimes(recording.First, recording.Last).Select(l => (l.instance_id, l.enabled)));
    }

    [Fact]
    public void StartingWithoutRecordersWarnsThrowsAndWritesNothing()
    {
        // The manager is added while its object is inactive, so the path is set before it starts.
        // When the object is activated it finds no recorders, logs both messages and creates no
        // file.
        var go = new GameObject("Manager");
        go.SetActive(false);
        go.AddComponent<TobiiRecordingManager>().recordingPath = Dir;
        go.SetActive(true);
        Assert.True(Logged("No recorders were added"));
        Assert.True(Logged("Must have a least 1 recorder"));
        Assert.Empty(Directory.GetFiles(Dir));
    }
}
