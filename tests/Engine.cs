using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Every test drives the one engine stand-in, so each starts from a fresh engine and tracker, with
/// a persistent data path of its own that is deleted afterwards.
/// </summary>
public abstract class EngineTest : IDisposable
{
    protected readonly string Dir = Directory.CreateTempSubdirectory("engine-test").FullName;

    protected EngineTest()
    {
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Dir);
        EngineLoop.Reset();
        Tobii.XR.TrackerInput.Reset();
    }

    public virtual void Dispose()
    {
        EngineLoop.Quit();
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", null);
        Tobii.XR.TrackerInput.Reset();
        Directory.Delete(Dir, true);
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
