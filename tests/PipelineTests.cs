/*
 * Checks the gaze pipeline wrapper from four sides: the command-line entry point, typed time
 * series filled from query results, the window of samples fed to the pipeline, and the errors
 * raised by bad definitions. Most tests build a window with PipelineCommand.Feed, create a
 * Pipeline from PipelineCommand.Definition, run Execute on the window's frame and eye-tracking
 * arrays, and read columns into TimeSeries objects through QueryResult. Native failures surface as
 * Exception messages that carry the native error name.
 */
using System;
using System.IO;
using System.Linq;
using Tobii.Ocumen.Filters;
using Tobii.XR;
using Xunit;

public class PipelineTests : EngineTest
{
    /// <summary>
    /// Sends both standard output and standard error to one StringWriter, so text from either
    /// stream lands in a single string; the finally block puts the previous writers back even if
    /// Run throws, so later tests still print to the real console.
    /// </summary>
    static (int code, string output) Command(params string[] args)
    {
        var output = new StringWriter();
        TextWriter stdout = Console.Out, stderr = Console.Error;
        Console.SetOut(output);
        Console.SetError(output);
        try { return (PipelineCommand.Run(args), output.ToString()); }
        finally
        {
            Console.SetOut(stdout);
            Console.SetError(stderr);
        }
    }

    [Fact]
    public void CommandPrintsSeriesThatFollowGazeAndBlinkAndEndsInTheErrorOfAnUnknownAlgorithm()
    {
        // The summaries compress runs of equal values: "108.3-600 false x60" is 60 samples from
        // time 108.3 to 600, and "-" marks samples with no valid value. The four blink runs add up
        // to 60 + 18 + 30 + 12 = 120, the stated count.
        var (code, output) = Command();
        Assert.Equal(0, code);
        Assert.Contains("blink.is_blinking (Boolean, 120): 108.3-600 false x60, 608.3-750 true x18, 758.3-1000 false x30, 1008.3-1100 - x12", output);
        Assert.Contains("741.7 133.33, 750 141.67, 758.3-1000 0 x30", output);
        Assert.Contains("gaze_velocity.velocity (Single, 120): 108.3 -, 116.7-200 0 x11, 208.3 1200.07, 216.7-400 0 x23, 408.3-600 30 x24, 608.3-758.3 - x19", output);
        Assert.Contains("gaze_velocity.is_saccade (Boolean, 120): 108.3 -, 116.7-200 false x11, 208.3 true, 216.7-600 false x47", output);

        (code, output) = Command("nonsense_algo");
        Assert.Equal(1, code);
        Assert.EndsWith("Error creating pipeline: AlgorithmNotFound", output.Trim());
    }

    [Fact]
    public void SeriesOnlyGrowAndGetIgnoresInvalidEntriesAndThosePastCount()
    {
        var window = PipelineCommand.Feed(false);
        var pipeline = Pipeline.Create(PipelineCommand.Definition);
        var samples = window.EyeTrackingData.ToArray();
        pipeline.Execute(window.FrameData.ToArray(), samples);
        // A capacity of 4 is far below the 120 results, so QueryResult has to grow the series
        // itself.
        var series = new TimeSeries<float>(4);
        pipeline.QueryResult("gaze_velocity", "velocity", series);
        Assert.Equal(120u, series.Count);
        // Index 0 is the first sample, which the summary prints as "-", so Get returns null for an
        // invalid entry. Index 12 is the 208.3 spike: one sample at 108.3 and eleven from 116.7 to
        // 200 come before it.
        Assert.Null(series.Get(0));
        Assert.Equal(1200f, series.Get(12).Value, 0);

        // Keeping the array reference lets the check below confirm that a smaller result reuses
        // the same storage instead of shrinking it.
        var values = series.Values;
        pipeline.Execute(window.FrameData.ToArray(), samples.Take(13).ToArray());
        pipeline.QueryResult("gaze_velocity", "velocity", series);
        // Only 13 samples were executed, so Count drops to 13. The validity flag left at index 50
        // by the first run is still set, yet Get(50) returns null because 50 is not below Count.
        // uint.MaxValue is refused in the same way.
        Assert.Equal(13u, series.Count);
        Assert.Same(values, series.Values);
        Assert.True(series.Validities[50].Is);
        Assert.Null(series.Get(50));
        Assert.Null(series.Get(uint.MaxValue));

        // EnsureCapacity resizes both arrays to exactly 200. The flag at index 5, which was valid
        // before, reads false afterwards.
        series.EnsureCapacity(200);
        Assert.Equal(200, series.Values.Length);
        Assert.Equal(200, series.Validities.Length);
        Assert.False(series.Validities[5].Is);
    }

    [Fact]
    public void QueryMapsElementTypesToOutputTypesAndRefusesOthers()
    {
        var window = PipelineCommand.Feed(false);
        var pipeline = Pipeline.Create(PipelineCommand.Definition);
        pipeline.Execute(window.FrameData.ToArray(), window.EyeTrackingData.ToArray());
        // Each column is read into a series whose element type matches the column's type: Boolean
        // into bool, closed_eyes into byte, blink_count into uint.
        var blinking = new TimeSeries<bool>(0);
        pipeline.QueryResult("blink", "is_blinking", blinking);
        // These indices sit at the run edges of the printed summary: 0-59 false, 60-77 true,
        // 78-107 false, and 108-119 invalid, so the results are false, true, false and null.
        Assert.Equal(new bool?[] {false, true, false, null}, new uint[] {59, 60, 78, 119}.Select(blinking.Get));
        var closed = new TimeSeries<byte>(0);
        pipeline.QueryResult("blink", "closed_eyes", closed);
        Assert.Equal((byte) 2, closed.Get(60));
        var count = new TimeSeries<uint>(0);
        pipeline.QueryResult("blink", "blink_count", count);
        Assert.Equal(1u, count.Get(100));

        // A failed query also resets the series: count held blink_count results just before, and
        // after the InvalidDowncast error its Count is 0.
        Assert.Contains("InvalidDowncast", Assert.Throws<Exception>(() => pipeline.QueryResult("blink", "duration_ms", count)).Message);
        Assert.Equal(0u, count.Count);
        // A column that blink does not produce gives MissingAttachments, and an algorithm absent
        // from the definition gives AlgorithmNotFound. Element types with no matching output type,
        // such as int and char, get ArgumentOutOfRangeException instead.
        Assert.Contains("MissingAttachments", Assert.Throws<Exception>(() => pipeline.QueryResult("blink", "velocity", count)).Message);
        Assert.Contains("AlgorithmNotFound", Assert.Throws<Exception>(() => pipeline.QueryResult("fixation", "eyes", closed)).Message);
        Assert.Throws<ArgumentOutOfRangeException>(() => pipeline.QueryResult("blink", "blink_count", new TimeSeries<int>(0)));
        Assert.Throws<ArgumentOutOfRangeException>(() => pipeline.QueryResult("blink", "blink_count", new TimeSeries<char>(0)));
    }

    [Fact]
    public void WindowKeepsTheSamplesAndFramesOfItsLastSecond()
    {
        var window = PipelineCommand.Feed(false);
        var now = TobiiXR.Advanced.GetSystemTimestamp();
        var samples = window.EyeTrackingData.Select(d => d.system_timestamp.Value).ToArray();
        var frames = window.FrameData.Select(d => d.system_timestamp.Value).ToArray();
        Assert.Equal(120, samples.Length);
        Assert.Equal(61, frames.Length);
        // Every sample and frame lies within WindowUs before the current system timestamp. The
        // last frame carries exactly that timestamp, and no data is left queued afterwards.
        Assert.All(samples.Concat(frames), t => Assert.InRange(t, now - PipelineCommand.WindowUs, now));
        Assert.Equal(now, frames.Last());
        Assert.Empty(TobiiXR.Advanced.QueuedData);
    }

    [Fact]
    public void CreateFailsWithTheNativeErrorOfABadDefinition()
    {
        // Each bad definition is checked against the fixed prefix plus the native error name: a
        // repeated algorithm, a non-numeric parameter value, and a definition that is only a
        // comment.
        foreach (var (definition, error) in new[]
                 {
                     ("blink; blink", "InvalidConfiguration"),
                     ("gaze_velocity saccade_threshold=fast", "PipelineConfigRead"), ("# nothing", "PipelineConfigRead"),
                 })
            Assert.Equal("Error creating pipeline: " + error, Assert.Throws<Exception>(() => Pipeline.Create(definition)).Message);
        // Collecting and waiting for finalizers makes objects left by the failed Create calls
        // finalize while this test is still running.
        GC.Collect();
        GC.WaitForPendingFinalizers();
    }
}
