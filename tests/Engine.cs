using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Every test drives the one engine stand-in, so each starts from a fresh engine and tracker.
/// </summary>
public abstract class EngineTest
{
    protected EngineTest()
    {
        EngineLoop.Reset();
        Tobii.XR.TrackerInput.Reset();
    }

    /// <summary>
    /// Runs example commands, one a line, as typed after the scene starts.
    /// </summary>
    protected static void Run(params string[] lines)
    {
        foreach (var line in lines) Program.Execute(line.Split(' '));
    }

    protected static GameObject Find(string path) => Program.Find(path);

    protected static bool Logged(string text) => EngineLoop.LogLines.Any(l => l.Contains(text));
}
