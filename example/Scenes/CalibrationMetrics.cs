using Tobii.Ocumen.Configuration.Samples.CalibrationMetrics;
using TMPro;
using UnityEngine;

static partial class Scenes
{
    /// <summary>
    /// Calibration metrics: the view with its root under the main camera, the three disc materials and
    /// the label prefab (a text on a RectTransform with its StimulusLabelView).
    /// </summary>
    static void CalibrationMetrics(string[] args)
    {
        EngineLoop.RegisterScene("calibration-metrics", () =>
        {
            var camera = MainCamera();
            var root = Child("Calibration Metrics", camera);
            var label = EngineLoop.NewPrefab("Stimulus Label");
            label.AddComponent<RectTransform>();
            label.AddComponent<TextMeshPro>();
            label.AddComponent<StimulusLabelView>();
            var view = Make("CalibrationMetricsView");
            var metrics = view.AddComponent<CalibrationMetricsView>();
            Set(metrics, "stimulusLabelPrefab", label);
            Set(metrics, "rootTransform", root.transform);
            SetStdDevMaterials(metrics);
            Activate(camera, view);
        });
        EngineLoop.LoadScene("calibration-metrics");
    }
}
