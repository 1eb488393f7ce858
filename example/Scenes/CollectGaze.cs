using System;
using TMPro;
using UnityEngine;

static partial class Scenes
{
    /// <summary>
    /// Gaze quality check: under the camera, the collect view with its calibration visuals (background,
    /// message, pivot with the blue dot 2 m ahead) and a pattern of a centre and four points 10° out,
    /// and the quality view with the stimulus and gaze-point prefabs. Both sit at the camera, so the
    /// dot's positions are in head space like the gaze rays and the device's calibration points.
    /// </summary>
    static void CollectGaze(string[] args)
    {
        EngineLoop.RegisterScene("collect-gaze", () =>
        {
            var camera = MainCamera();

            var stimulus = EngineLoop.NewPrefab("Stimulus");
            Sphere("Sphere", stimulus, 0.02f, "Stimulus", Color.green);
            Child("Label", stimulus, new Vector3(0, 0.06f, 0)).AddComponent<TextMeshPro>();
            stimulus.AddComponent<StimulusView>();
            var gazePoint = EngineLoop.NewPrefab("Gaze Point");
            gazePoint.transform.localScale = new Vector3(0.005f, 0.005f, 0.005f);

            var quality = Make("Gaze Quality", camera.transform);
            var qualityView = quality.AddComponent<GazeQualityView>();
            Set(qualityView, "stimulusPrefab", stimulus);
            Set(qualityView, "gazePointPrefab", gazePoint);

            var collect = Make("Collect Gaze", camera.transform);
            var calibration = Child("Calibration", collect);
            Child("Background", calibration);
            Child("Message", calibration, new Vector3(0, 0, 2)).AddComponent<TextMeshPro>();
            Sphere("Point", Child("Calibration Pivot", calibration), 0.03f, "Blue", new Color(0, 0, 1)).transform.localPosition = new Vector3(0, 0, 2);

            var view = collect.AddComponent<CollectGazeView>();
            var pointType = typeof(CollectGazeView).GetNestedType("CalibrationPoint", System.Reflection.BindingFlags.NonPublic);
            var pattern = new[] {(0f, 0f), (10f, 0f), (10f, 90f), (10f, 180f), (10f, 270f)};
            var points = Array.CreateInstance(pointType, pattern.Length);
            for (var i = 0; i < pattern.Length; i++)
                points.SetValue(Activator.CreateInstance(pointType, pattern[i].Item1, pattern[i].Item2), i);
            Set(view, "calibrationPattern", points);
            Set(view, "movementAnimationCurve", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)));
            Set(view, "gazeQualityView", qualityView);

            Activate(camera, quality, collect);
        });
        EngineLoop.LoadScene("collect-gaze");
    }

    static GameObject Sphere(string name, GameObject parent, float size, string material, Color color)
    {
        var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        go.name = name;
        go.transform.SetParent(parent.transform, false);
        go.transform.localScale = new Vector3(size, size, size);
        go.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) {name = material, color = color};
        return go;
    }
}
