using Tobii.Ocumen.Configuration.Samples.CalibrationMetrics;
using TMPro;
using UnityEngine;

static partial class Scenes
{
    /// <summary>
    /// Gaze-space comparison: the view's text and gaze marker, a canvas that a trigger toggles and
    /// a pendulum.
    /// </summary>
    static void Vor(string[] args)
    {
        EngineLoop.RegisterScene("vor", () =>
        {
            var camera = MainCamera();
            var marker = Make("Gaze Marker", null, new Vector3(0, 0, 3));
            var text = Make("Gaze Space", null, new Vector3(0, 1, 3));
            text.AddComponent<TextMeshPro>();
            Set(text.AddComponent<VestibularOcularReflexView>(), "gazeVisualizerTransform", marker.transform);
            var canvas = Make("Canvas", null, new Vector3(0, -1, 3));
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<ToggleWithConfiguredButton>();
            var pendulum = Make("Pendulum", null, new Vector3(0, 0, 4));
            pendulum.AddComponent<PendularMove>();
            Activate(camera, marker, text, canvas, pendulum);
        });
        EngineLoop.LoadScene("vor");
    }
}
