// The example: plays the engine's part for the program's scenes (builds a scene, runs frames, feeds
// input) and calls the program's libraries. See README.md for the scenes and commands.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Tobii.XR;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Command-line entry point. The first argument chooses a command or a scene; a scene then runs
/// commands read line by line from standard input.
/// </summary>
static class Program
{
    static int Main(string[] args)
    {
        // Invariant culture makes float.Parse in Execute and all number formatting independent of
        // the machine's locale, so "0.5" always parses as one half.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: SCENE [args] | read FILE… | read HOST:PORT MIRROR | calibrate | pipeline");
            return 2;
        }
        var rest = args.Skip(1).ToArray();
        // Command names are matched before scene names.
        switch (args[0])
        {
            case "read": return ReadCommand.Run(rest);
            case "calibrate": return CalibrateCommand.Run(rest);
            case "pipeline": return PipelineCommand.Run(rest);
        }
        if (!Scenes.Build(args[0], rest))
        {
            Console.Error.WriteLine($"unknown scene '{args[0]}'; scenes: {string.Join(", ", Scenes.Names)}");
            return 2;
        }
        string line;
        // Reads until end of input or a line that is just "quit". Each line's exception is caught
        // and printed, so a bad line such as "gaze 1" (missing words) leaves the loop running.
        while ((line = Console.In.ReadLine()) != null && line.Trim() != "quit")
        {
            try { Execute(line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries)); }
            catch (Exception e) { Console.WriteLine($"command failed: {e.Message}"); }
        }
        EngineLoop.Quit();
        return 0;
    }

    internal static void Execute(string[] words)
    {
        if (words.Length == 0) return;
        // The words after the command, joined with single spaces, so paths containing spaces
        // survive the split.
        var rest = string.Join(" ", words.Skip(1));
        switch (words[0])
        {
            case "frames": EngineLoop.RunFrames(int.Parse(words[1])); break;
            case "key": EngineLoop.PressKey(Enum.Parse<KeyCode>(words[1], true)); break;
            case "trigger": EngineLoop.PressTrigger(); break;
            case "gaze":
                // "gaze none" clears the direction. Otherwise it needs exactly three numbers, such
                // as "gaze 0 0 1".
                TrackerInput.GazeDirection = words[1] == "none"
                    ? (Vector3?) null
                    : new Vector3(float.Parse(words[1]), float.Parse(words[2]), float.Parse(words[3]));
                break;
            case "blink": TrackerInput.EyesClosed = words[1] == "on"; break;
            case "pause": EngineLoop.SetPaused(words[1] == "on"); break;
            case "click":
                var button = Find(rest).GetComponent<Button>();
                // Inactive or non-interactable buttons are reported instead of clicked.
                if (!button.gameObject.activeInHierarchy || !button.interactable) Console.WriteLine($"{rest} is not clickable");
                else button.onClick.Invoke();
                break;
            case "toggle":
                // The path is every word between the command and the last word, which must be "on"
                // or anything else for off: "toggle Menu/Show grid on" uses the path "Menu/Show
                // grid".
                var path = string.Join(" ", words.Skip(1).Take(words.Length - 2));
                // GetComponentInChildren also finds a Toggle placed below the named object.
                Find(path).GetComponentInChildren<Toggle>().isOn = words[words.Length - 1] == "on";
                break;
            case "show": Show(); break;
            default: Console.WriteLine($"unknown command '{words[0]}'"); break;
        }
    }

    /// <summary>
    /// An object by its hierarchy path, "Root/Child/Grandchild", in any loaded scene.
    /// </summary>
    internal static GameObject Find(string path)
    {
        // The part before the first slash names a root object; the remainder is resolved under it
        // by Descend.
        var slash = path.IndexOf('/');
        var rootName = slash < 0 ? path : path.Substring(0, slash);
        for (var i = 0; i < SceneManager.sceneCount; i++)
            foreach (var root in SceneManager.GetSceneAt(i).GetRootGameObjects().Where(x => x.name == rootName))
            {
                // Several roots can share the name, across all loaded scenes, and the first one
                // whose remaining path resolves is returned.
                var found = slash < 0 ? root.transform : Descend(root.transform, path.Substring(slash + 1));
                if (found != null) return found.gameObject;
            }
        throw new ArgumentException($"no object at '{path}'");
    }

    /// <summary>
    /// A child by name, else the child that shows that text (rows made from one prefab share a name).
    /// </summary>
    static Transform Descend(Transform t, string path)
    {
        foreach (var name in path.Split('/'))
        {
            // A child name is tried first; failing that, the first child whose first Text in its
            // subtree matches the segment exactly. For example, "List/Level 2" finds the row
            // labelled "Level 2" among rows that all share one name.
            var next = t.Find(name);
            for (var i = 0; next == null && i < t.childCount; i++)
                if (t.GetChild(i).GetComponentInChildren<Text>()?.text == name) next = t.GetChild(i);
            if ((t = next) == null) return null;
        }
        return t;
    }

    /// <summary>
    /// Lists every loaded scene, marks the active one, and prints each root's tree.
    /// </summary>
    static void Show()
    {
        for (var i = 0; i < SceneManager.sceneCount; i++)
        {
            var scene = SceneManager.GetSceneAt(i);
            Console.WriteLine($"scene {scene.name}{(scene == SceneManager.GetActiveScene() ? " (active)" : "")}");
            foreach (var root in scene.GetRootGameObjects()) Show(root.transform, root.name);
        }
    }

    static void Show(Transform t, string path)
    {
        // Skipping objects with activeSelf false also skips their whole subtree, since the
        // recursion stops here.
        if (!t.gameObject.activeSelf) return;
        var p = t.position;
        // Shows the world position, plus text, toggle, canvas, material and audio state when the
        // object has those components.
        var line = new StringBuilder($"  {path} ({p.x:0.###}, {p.y:0.###}, {p.z:0.###})");
        var text = t.GetComponent<Text>();
        if (text != null) line.Append($" text=\"{text.text}\"");
        var tmp = t.GetComponent<TMP_Text>();
        if (tmp != null) line.Append($" text=\"{tmp.text}\"");
        var toggle = t.GetComponent<Toggle>();
        if (toggle != null) line.Append(toggle.isOn ? " toggle=on" : " toggle=off");
        var canvas = t.GetComponent<Canvas>();
        if (canvas != null) line.Append(canvas.enabled ? " canvas=shown" : " canvas=hidden");
        var renderer = t.GetComponent<Renderer>();
        if (renderer != null && renderer.sharedMaterial != null) line.Append($" material={renderer.sharedMaterial.name}");
        var audio = t.GetComponent<AudioSource>();
        if (audio != null && audio.clip != null) line.Append($" clip={audio.clip.name}{(audio.isPlaying ? " (playing)" : "")}");
        Console.WriteLine(line.ToString());
        // Child paths are built as "parent/child", the same form that Find accepts.
        for (var i = 0; i < t.childCount; i++) Show(t.GetChild(i), path + "/" + t.GetChild(i).name);
    }
}
