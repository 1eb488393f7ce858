using System;
using System.Linq;
using UnityEngine;

static partial class Scenes
{
    static readonly string[] ScenarioNames = {"Blink", "ComplexMeshes", "Nystagmus", "RandomStaticObjects", "Saccade", "SmoothPursuit", "VeryShort"};

    static string ScenarioPath(string name) => $"Assets/Scenes/Scenarios/{name} Scenario.unity";

    /// <summary>
    /// The scenario scenes under the paths that the training scene's references name.
    /// </summary>
    static void RegisterScenarios()
    {
        Action[] builders =
        {
            BlinkScenario, ComplexMeshesScenario, NystagmusScenario, RandomStaticObjectsScenario, SaccadeScenario,
            SmoothPursuitScenario, VeryShortScenario
        };
        for (var i = 0; i < ScenarioNames.Length; i++) EngineLoop.RegisterScene(ScenarioPath(ScenarioNames[i]), builders[i]);
    }

    /// <summary>
    /// One scenario scene alone as the active scene: it runs standalone and records to its own file.
    /// </summary>
    static void Scenario(string[] args)
    {
        if (args.Length != 1 || !ScenarioNames.Contains(args[0]))
        {
            Console.Error.WriteLine($"usage: scenario NAME; names: {string.Join(", ", ScenarioNames)}");
            Environment.Exit(2);
        }
        RegisterScenarios();
        EngineLoop.LoadScene(ScenarioPath(args[0]));
    }
}
