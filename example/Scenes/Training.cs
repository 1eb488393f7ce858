using System.Linq;
using Tobii.Focus.Training;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

static partial class Scenes
{
    /// <summary>
    /// The training operator screen: camera rig, instructions, operations view with its buttons and
    /// scenario row prefab, the manager with a scene reference per scenario and the recorders, the
    /// user monitor and the misuse protection with its three clips.
    /// </summary>
    static void Training(string[] args)
    {
        RegisterScenarios();
        EngineLoop.RegisterScene("training", () =>
        {
            var rig = Make("Camera Rig");
            var camera = MainCamera(rig.transform);
            var instructions = Make("Instructions", null, new Vector3(0, 1.5f, 2));
            instructions.AddComponent<Canvas>();
            Child("Text", instructions).AddComponent<Text>().text = "Select the scenarios, then run or record them.";

            var row = EngineLoop.NewPrefab("Scenario Toggle");
            row.AddComponent<ScenarioToggleView>();
            Child("Label", row).AddComponent<Text>();
            Child("Toggle", row).AddComponent<Toggle>();

            var operations = Make("OperationsView", null, new Vector3(-1, 1, 2));
            operations.AddComponent<Canvas>();
            var content = Child("Content", operations);
            Child("Content", Child("Viewport", Child("Scenarios", content)));
            foreach (var button in new[] {"Dry Run", "Record One", "Record Separately", "Abort"})
                Child(button, content).AddComponent<Button>();
            content.transform.Find("Abort").gameObject.SetActive(false);
            Set(operations.AddComponent<OperationsView>(), "scenarioTogglePrefab", row);

            var manager = Make("TrainingManager");
            var training = manager.AddComponent<TrainingManager>();
            Set(training, "cameraRig", rig.transform);
            Set(training, "instructionsView", instructions);
            Set(training, "operationsView", operations.GetComponent<OperationsView>());
            Set(training, "scenarioScenes", ScenarioNames.Select(n => new AssetReference(ScenarioPath(n))).ToArray());
            AddRecorders(manager);

            var monitor = Make("UserMonitorView", null, new Vector3(1, 1, 2));
            var values = Child("Content", monitor);
            Child("Values", values).AddComponent<Text>();
            Child("Reset", values).AddComponent<Button>();
            monitor.AddComponent<UserMonitorView>();

            var protection = Make("AdvancedAIMisuseProtectionSystem");
            protection.AddComponent<AudioSource>();
            var system = protection.AddComponent<AdvancedAIMisuseProtectionSystem>();
            system.Mouse = AudioClip.Create("Mouse", 88200, 1, 44100, false);
            system.EyeTracking = AudioClip.Create("EyeTracking", 88200, 1, 44100, false);
            system.Unknown = AudioClip.Create("Unknown", 88200, 1, 44100, false);

            Activate(camera, rig, instructions, operations, manager, monitor, protection);
        });
        EngineLoop.LoadScene("training");
    }

    /// <summary>
    /// What every scenario scene has: its own camera, its instructions view (hidden until the script
    /// shows it) and the scenario object with the script and the four recorders for a standalone run.
    /// The object stays inactive until the caller has added what the script finds and sets its fields.
    /// </summary>
    static T ScenarioScene<T>(string name) where T : ScenarioWithInstructionsBase
    {
        Activate(MainCamera());
        var instructions = Make(name + " Instructions", null, new Vector3(0, 1.5f, 2));
        instructions.AddComponent<Canvas>();
        Child("Text", instructions).AddComponent<Text>().text = $"{name}: press the trigger or Space to start.";
        var root = Make(name + " Scenario");
        var script = Set(root.AddComponent<T>(), "instructionsView", instructions);
        AddRecorders(root);
        return script;
    }

    static Material NamedMaterial(string name) => new Material(Shader.Find("Standard")) {name = name};

    /// <summary>
    /// A primitive (mesh, renderer, collider) under <paramref name="parent"/>, uniformly scaled.
    /// </summary>
    static GameObject Primitive(PrimitiveType type, string name, GameObject parent, Vector3 position, float scale)
    {
        var go = GameObject.CreatePrimitive(type);
        go.name = name;
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = position;
        go.transform.localScale = Vector3.one * scale;
        return go;
    }
}
