/*
 * Works out from the arguments whether to read a live stream, one file or a set of files, then
 * opens a WorldConnector for that source and builds a WorldReader on the connector's context. For
 * a stream, Poll calls ReadIncremental until the totals stop changing, and only then does the
 * description run. Versions reports format compatibility, and Describe runs every query for each
 * user. The library's log messages wait in a queue and are printed by Messages after each stage,
 * again after disposal in the finally block, so messages raised while reading or closing still
 * appear. Every query delivers its results through a callback that copies them into locals, and
 * the code reads those locals right after the call.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Ocumen.Piglet;
using Tobii.Ocumen.Recording;
using Tobii.XR.Common;
using Version = Ocumen.Piglet.Version;

/// <summary>
/// Reads recordings back through WorldConnector and WorldReader. `read FILE…`: one file, or several
/// read together as one recording. `read HOST:PORT MIRROR [SECONDS]`: a live stream, copied to
/// MIRROR and polled until nothing new arrives for SECONDS (default 2). Both end with what each
/// query returns per user; the library's messages are printed as they come.
/// </summary>
static class ReadCommand
{
    /// <summary>
    /// The console entry point. The overload below writes to any TextWriter, so the same output can
    /// be captured somewhere other than the console.
    /// </summary>
    public static int Run(string[] args) => Run(args, Console.Out);

    internal static int Run(string[] args, TextWriter o)
    {
        var quiet = 2.0;
        if (args.Length == 0 || args.Length == 3 && IsAddress(args[0]) && !double.TryParse(args[2], NumberStyles.Float, CultureInfo.InvariantCulture, out quiet))
        {
            o.WriteLine("usage: read FILE… | read HOST:PORT MIRROR [SECONDS]");
            return 2;
        }
        // Trace level queues every message, but Messages prints only those whose level is at or
        // below Info in the enum's order.
        Interop.init_logging(new LoggerConfiguration { log_level = LogLevel.Trace, max_log_wait_ms = 1000 });
        // A network read needs two or three arguments and a first argument that looks like
        // HOST:PORT and is not an existing file, so a real file named like an address is still
        // read as a file. Any other argument count of two or more is treated as a list of files.
        var network = args.Length >= 2 && args.Length <= 3 && !File.Exists(args[0]) && IsAddress(args[0]);
        // Declared outside the try so the finally block can dispose whichever objects were
        // actually created; each stays null if its construction threw.
        WorldConnector connector = null;
        WorldReader reader = null;
        try
        {
            if (network)
            {
                o.WriteLine($"reading stream {args[0]}, mirrored to {args[1]}");
                connector = WorldConnector.FromNetwork(args[0], args[1]);
                reader = WorldReader.FromConnector(connector.Context);
                // Polling finishes before anything is described, so the description covers
                // everything that arrived from the stream.
                Poll(reader, quiet, o);
            }
            else if (args.Length == 1)
            {
                o.WriteLine($"reading {args[0]}");
                connector = WorldConnector.FromFile(args[0]);
                reader = WorldReader.FromConnector(connector.Context);
            }
            else
            {
                o.WriteLine($"reading {args.Length} files as one recording: {string.Join(", ", args)}");
                // The file set is built and the connector is created from its context inside the
                // using block; the set is disposed once the connector exists.
                using (var files = MultipleFiles.New())
                {
                    foreach (var file in args) files.AddFile(file);
                    connector = WorldConnector.FromMultipleFiles(files.Context);
                }
                reader = WorldReader.FromConnector(connector.Context);
            }
            // Flushes messages raised while opening, so they print ahead of the version line.
            Messages(o);
            Versions(connector, o);
            Describe(reader, o);
            return 0;
        }
        catch (InteropException<Error> e)
        {
            // Flushes first so the library's own messages about the failure come before the error
            // line. Only InteropException<Error> is caught here; any other exception propagates,
            // and the finally block still runs.
            Messages(o);
            o.WriteLine($"error: cannot read {string.Join(" ", args)}: {e.Message}");
            return 1;
        }
        finally
        {
            // Disposes in reverse order of creation, since the reader was built on the connector's
            // context, then prints any messages raised during disposal.
            reader?.Dispose();
            connector?.Dispose();
            Messages(o);
        }
    }

    static bool IsAddress(string s)
    {
        // Takes the last colon, so "[::1]:80" passes. It needs at least one character before the
        // colon, digits only after it, and no '/': "host:4000" passes, while "C:/rec/a.bin", ":80"
        // and "host:" fail.
        var colon = s.LastIndexOf(':');
        return colon > 0 && colon < s.Length - 1 && s.Substring(colon + 1).All(char.IsDigit) && !s.Contains('/');
    }

    /// <summary>
    /// Takes in what has arrived every 0.1 s and prints the running totals when they change (at
    /// most every half second), until nothing new came for `quiet` seconds.
    /// </summary>
    static void Poll(WorldReader reader, double quiet, TextWriter o)
    {
        // changed starts at 0, so a stream that never delivers anything ends the loop after
        // `quiet` seconds. shown starts at -1, so the first tally prints at once.
        var clock = Stopwatch.StartNew();
        string last = null, printed = null;
        double changed = 0, shown = -1;
        // Stops once `quiet` seconds pass without a change: with quiet 2 and the last new data at
        // 5.3 s, the loop exits at about 7.3 s.
        while (clock.Elapsed.TotalSeconds - changed < quiet)
        {
            reader.ReadIncremental();
            Messages(o);
            var now = Tally(reader);
            // Tally returns a different string whenever any count moves, so comparing strings
            // detects new data of any kind. The first pass always counts as a change because last
            // starts as null.
            if (now != last) (last, changed) = (now, clock.Elapsed.TotalSeconds);
            if (now != printed && clock.Elapsed.TotalSeconds - shown >= 0.5)
            {
                o.WriteLine($"  {clock.Elapsed.TotalSeconds:0.0} s: {now}");
                (printed, shown) = (now, clock.Elapsed.TotalSeconds);
            }
            Thread.Sleep(100);
        }
        // The half-second throttle can leave the final totals unprinted, so they are printed here
        // with the time they last changed.
        if (last != printed) o.WriteLine($"  {changed:0.0} s: {last}");
        o.WriteLine($"nothing new for {quiet:0.#} s: arrived {last}");
    }

    /// <summary>
    /// How many records of each kind the reader has so far, over all users.
    /// </summary>
    static string Tally(WorldReader reader)
    {
        // Counts cover each user over the whole recording's time span as it stands now, summed
        // over all users.
        reader.RecordingInformation(out var info);
        int frames = 0, poses = 0, gaze = 0, geometries = 0, posed = 0, lifetimes = 0, tracks = 0;
        foreach (var user in Users(reader))
        {
            var range = Range(user, info);
            reader.LatestFrameNumbersFor(range, (s, _) => frames += s.Count, IntPtr.Zero);
            reader.LatestHeadsetPosesFor(range, (s, _) => poses += s.Count, IntPtr.Zero);
            reader.LatestAdvancedGazeFor(range, (s, _) => gaze += s.Count, IntPtr.Zero);
            reader.LatestColliderGeometriesFor(range, (s, _) => geometries += s.Count, IntPtr.Zero);
            reader.LatestColliderPosesFor(range, (s, _) => posed += s.Count, IntPtr.Zero);
            reader.LatestInstanceLifetimeFor(range, (s, _) => lifetimes += s.Count, IntPtr.Zero);
            reader.TrackedWellKnowns((s, _) => tracks += s.Count, user, IntPtr.Zero);
        }
        return $"{frames} frame numbers, {poses} headset poses, {gaze} gaze samples, {geometries} collider geometries, " +
               $"{posed} colliders posed, {lifetimes} lifetimes, {tracks} generic tracks";
    }

    /// <summary>
    /// Gathers the connection state, both version pairs and a compatibility verdict on one line.
    /// </summary>
    static void Versions(WorldConnector connector, TextWriter o)
    {
        connector.ConnectionState(out var state);
        connector.AppVersion(out var app);
        connector.StreamVersion(out var stream);
        string compatible;
        try
        {
            // CheckCompatible reports a mismatch by throwing InteropException<Error>. It is caught
            // so that an incompatible recording is still described.
            connector.CheckCompatible();
            compatible = "compatible";
        }
        catch (InteropException<Error>)
        {
            compatible = "NOT compatible";
        }
        o.WriteLine($"  {state}; written by {V(app)}, stream format {V(stream)}; this library {V(Interop.version_piglet())}, " +
                    $"format {V(Interop.version_postal())}: {compatible}");
    }

    static void Describe(WorldReader reader, TextWriter o)
    {
        reader.RecordingInformation(out var info);
        // Reinterprets the duration's storage as a long. The output treats it as microseconds,
        // dividing by 1e6 for seconds.
        var duration = Unsafe.As<SystemDuration, long>(ref info.duration);
        var users = Users(reader);
        o.WriteLine($"  time {info.first.Value} to {info.last.Value} µs ({duration / 1e6:0.###} s), users: {string.Join(", ", users)}");
        foreach (var user in users)
        {
            var range = Range(user, info);
            TrackedData[] kinds = null;
            reader.TrackedData((s, _) => kinds = s.ToArray(), user, IntPtr.Zero);
            o.WriteLine($"user {user}: tracks {string.Join(", ", kinds)}");

            FrameNumber[] frames = null;
            reader.LatestFrameNumbersFor(range, (s, _) => frames = s.ToArray(), IntPtr.Zero);
            // Prints the count and the x0 values of the first and last entries.
            o.WriteLine(frames.Length == 0 ? "  frame numbers: none" : $"  frame numbers: {frames.Length}, {frames[0].x0} to {frames[frames.Length - 1].x0}");

            HeadsetPose[] heads = null;
            reader.LatestHeadsetPosesFor(range, (s, _) => heads = s.ToArray(), IntPtr.Zero);
            // Camera prints matrix elements m12–m14 as the position and m8–m10 as the facing.
            o.WriteLine(heads.Length == 0 ? "  headset poses: none" : $"  headset poses: {heads.Length}, camera first {Camera(heads[0])}, last {Camera(heads[heads.Length - 1])}");

            AdvancedEyeTrackingData[] gaze = null;
            reader.LatestAdvancedGazeFor(range, (s, _) => gaze = s.ToArray(), IntPtr.Zero);
            if (gaze.Length == 0) o.WriteLine("  gaze samples: none");
            else
            {
                var g = gaze[gaze.Length - 1];
                // The blinking count includes only samples in which both eyes report blinking.
                o.WriteLine($"  gaze samples: {gaze.Length}, {gaze[0].system_timestamp.Value} to {g.system_timestamp.Value} µs, " +
                            $"{gaze.Count(x => x.left.is_blinking.Is && x.right.is_blinking.Is)} blinking; last: left {Eye(g.left)}, " +
                            $"right {Eye(g.right)}, convergence {Opt(g.convergence_distance.ToNullable(), " m")}");
            }

            ColliderGeometry[] geometries = null;
            reader.LatestColliderGeometriesFor(range, (s, _) => geometries = s.ToArray(), IntPtr.Zero);
            o.WriteLine($"  collider geometries: {geometries.Length}");
            foreach (var c in geometries)
                o.WriteLine($"    collider {c.collider_id} of object {c.object_id}: {c.simple_geometry.shape} " +
                            $"center {P(c.simple_geometry.points0)} size {P(c.simple_geometry.points1)}");

            InstanceLifetime[] lifetimes = null;
            reader.LatestInstanceLifetimeFor(range, (s, _) => lifetimes = s.ToArray(), IntPtr.Zero);
            o.WriteLine($"  instance lifetimes: {(lifetimes.Length == 0 ? "none" : string.Join(", ", lifetimes.Select(l => $"{l.instance_id} {(l.enabled ? "enabled" : "disabled")}")))}");

            // Collider poses are queried per quarter of the time span rather than once over the
            // whole range.
            ColliderPoses(reader, range, o);

            int objectPoses = 0, objectGeometries = 0, gizmos = 0;
            reader.LatestObjectPosesFor(range, (s, _) => objectPoses = s.Count, IntPtr.Zero);
            // Object geometries are counted per callback call, while poses and gizmos take the
            // count of the single slice delivered.
            reader.LatestObjectGeometriesFor(range, (obj, data, _) => objectGeometries++, IntPtr.Zero);
            reader.LatestGizmos3dFor(range, (s, _) => gizmos = s.Count, IntPtr.Zero);
            o.WriteLine($"  object poses: {objectPoses}, object geometries: {objectGeometries}, gizmos: {gizmos}");

            Images(reader, range, o);
            Video(reader, user, info.last, o);
            Generic(reader, user, info, o);
        }
    }

    /// <summary>
    /// The latest pose of each collider in each quarter of the recording: a collider that stands
    /// still has one at its start only, one that moves has one in every quarter.
    /// </summary>
    static void ColliderPoses(WorldReader reader, UserInTimeRange range, TextWriter o)
    {
        // span is the inclusive range's length in microseconds; the quarters below split it.
        long first = range.first_inclusive.Value, span = range.last_inclusive.Value - first;
        o.WriteLine("  collider poses, latest per collider in each quarter:");
        for (var q = 0; q < 4; q++)
        {
            var part = range;
            // Every quarter after the first starts one microsecond past the previous quarter's
            // end, so no inclusive bound is queried twice. With first 0 and span 1000, the
            // quarters are 0–250, 251–500, 501–750 and 751–1000.
            part.first_inclusive = SystemTimestamp.From(first + span * q / 4 + (q == 0 ? 0 : 1));
            part.last_inclusive = SystemTimestamp.From(first + span * (q + 1) / 4);
            ColliderPose[] poses = null;
            reader.LatestColliderPosesFor(part, (s, _) => poses = s.ToArray(), IntPtr.Zero);
            o.WriteLine($"    {(part.first_inclusive.Value - first) / 1e6:0.00}-{(part.last_inclusive.Value - first) / 1e6:0.00} s: {poses.Length}" +
                        string.Concat(poses.Select(p => $", {p.collider_id} at {Position(p.frame_transform.local_to_world_matrix)}")));
        }
    }

    static void Images(WorldReader reader, UserInTimeRange range, TextWriter o)
    {
        // Queries each value of ImageTrack. found stays null, printed as "none", when the callback
        // never runs.
        foreach (ImageTrack track in Enum.GetValues(typeof(ImageTrack)))
        {
            string found = null;
            reader.Image(range, (byte)track, (image, _) =>
            {
                var d = image.descriptor;
                found = $"{d.dimensions.width}x{d.dimensions.height} {d.format}, {image.data.Count} bytes, first {string.Join(" ", image.data.Take(4))}";
            }, IntPtr.Zero);
            o.WriteLine($"  latest {track} image: {found ?? "none"}");
        }
    }

    static void Video(WorldReader reader, ulong user, SystemTimestamp last, TextWriter o)
    {
        // Video is looked up at the recording's last timestamp.
        var at = new UserAtTime { user_id = user, time = last };
        VideoFrameDescriptor? meta = null;
        reader.VideoFramesMeta(at, VideoTrack.RenderedGame, (m, _) => meta = m.ToNullable(), IntPtr.Zero);
        if (meta == null)
        {
            o.WriteLine("  video: none");
            return;
        }
        int frames = 0, bytes = 0, single = 0, init = 0;
        // Sums the frame count and bytes over every callback call for that time.
        reader.VideoFrames(at, VideoTrack.RenderedGame, (d, data, _) => (frames, bytes) = (frames + 1, bytes + data.Count), IntPtr.Zero);
        reader.VideoFrameSingleOnly(at, VideoTrack.RenderedGame, (d, data, _) => single = data.Count, IntPtr.Zero);
        reader.VideoFrameInitPacket(user, VideoTrack.RenderedGame, (d, data, _) => init = data.Count, IntPtr.Zero);
        var c = meta.Value.common_meta;
        o.WriteLine($"  video {meta.Value.track} at the end: frame {c.frame_id} ({c.frame_type}, {meta.Value.format} " +
                    $"{meta.Value.dimensions.width}x{meta.Value.dimensions.height}, {single} bytes) rendered at {c.rendered_time} µs; " +
                    $"decoding it takes {frames} frames ({bytes} bytes) after a {init} byte init packet");
    }

    /// <summary>
    /// Each generic track: its class, property, entity and user, and its samples with their times.
    /// </summary>
    static unsafe void Generic(WorldReader reader, ulong user, RecordingInformation info, TextWriter o)
    {
        WellKnownTypedTrack[] tracks = null;
        reader.TrackedWellKnowns((s, _) => tracks = s.ToArray(), user, IntPtr.Zero);
        o.WriteLine($"  generic tracks: {(tracks.Length == 0 ? "none" : tracks.Length.ToString())}");
        foreach (var track in tracks)
        {
            string cls = null, prop = null;
            ulong entity = 0;
            // Resolves the track's class name, property name and entity, which are needed to build
            // the descriptor for the data queries.
            reader.TrackedWellKnownsInfo(track.descriptor, user, (c, p, e, u, _) => (cls, prop, entity) = (c, p, e), IntPtr.Zero);
            reader.GenericDescriptor(cls, prop, InstanceID.From((int)entity), user, out var descriptor);
            reader.GenericCount(descriptor, info.first, info.last, out var count);
            // A descriptor's first field is the size of one sample in bytes.
            var size = Unsafe.As<Descriptor, ushort>(ref descriptor);
            // One timestamp per sample, filled by GenericData alongside the sample bytes.
            var times = new SystemTimestamp[count];
            // `fixed` on an empty array gives a null pointer, so at least one byte is allocated
            // even when count is 0.
            var data = new byte[Math.Max(1, count * size)];
            fixed (byte* p = data) reader.GenericData(descriptor, info.first, info.last, times, (IntPtr)p);
            // F32 samples print as size/4 floats read at offset i*size+k*4, so a 12-byte sample
            // prints three numbers. Other types print as dash-separated hex bytes.
            string Sample(int i) => track.track_type == WellKnownType.F32
                ? string.Join(" ", Enumerable.Range(0, size / 4).Select(k => BitConverter.ToSingle(data, i * size + k * 4).ToString("0.###")))
                : BitConverter.ToString(data, i * size, size);
            o.WriteLine($"    {cls}.{prop} of entity {entity} ({track.track_type}, {size} bytes a sample): {count} samples" +
                        (count == 0 ? "" : $", {Sample(0)} at {times[0].Value} µs to {Sample((int)count - 1)} at {times[count - 1].Value} µs"));
        }
    }

    /// <summary>
    /// User ids that the reader lists; every per-user query below takes its ids from here.
    /// </summary>
    static ulong[] Users(WorldReader reader)
    {
        ulong[] users = null;
        reader.ListUsers((s, _) => users = s.ToArray(), IntPtr.Zero);
        return users;
    }

    /// <summary>
    /// A range spanning the whole recording, from first to last inclusive.
    /// </summary>
    static UserInTimeRange Range(ulong user, RecordingInformation info) =>
        new UserInTimeRange { user_id = user, first_inclusive = info.first, last_inclusive = info.last };

    /// <summary>
    /// Prints the library's queued messages at their level.
    /// </summary>
    static void Messages(TextWriter o) => Interop.process_log_messages(m =>
    {
        // Each message is prefixed with its level in lower case.
        if (m.level <= LogLevel.Info) o.WriteLine($"  library {m.level.ToString().ToLowerInvariant()}: {m.message}");
    });

    static string V(Version v) => $"{v.major}.{v.minor}.{v.patch} ({v.build})";
    static string P(Point3f32 p) => $"({p.x:0.###}, {p.y:0.###}, {p.z:0.###})";
    /// <summary>
    /// Reads elements m12, m13 and m14 of the matrix.
    /// </summary>
    static string Position(Matrix4f32 m) => $"({m.m12:0.###}, {m.m13:0.###}, {m.m14:0.###})";
    static string Camera(HeadsetPose h) => $"at {Position(h.camera_to_world_matrix)} facing " +
                                           $"({h.camera_to_world_matrix.m8:0.###}, {h.camera_to_world_matrix.m9:0.###}, {h.camera_to_world_matrix.m10:0.###})";
    static string Opt(float? v, string unit) => v == null ? "none" : $"{v:0.###}{unit}";

    /// <summary>
    /// Prints the ray, or "no ray" when it is absent, along with the pupil diameter and the
    /// blinking flag when it is set.
    /// </summary>
    static string Eye(AdvancedPerEyeData e)
    {
        var ray = e.gaze_ray.ray.ToNullable();
        var dir = ray == null ? "no ray" : $"ray {P(ray.Value.origin)} -> ({ray.Value.direction.x:0.###}, {ray.Value.direction.y:0.###}, {ray.Value.direction.z:0.###})";
        return $"{dir}, pupil {Opt(e.pupil_diameter.ToNullable(), " mm")}{(e.is_blinking.Is ? ", blinking" : "")}";
    }
}
