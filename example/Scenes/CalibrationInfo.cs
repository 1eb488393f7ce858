using UnityEngine;
using UnityEngine.UI;

static partial class Scenes
{
    /// <summary>
    /// Calibration info: the view with its console text on a canvas and the three disc materials; the
    /// discs go under the main camera.
    /// </summary>
    static void CalibrationInfo(string[] args)
    {
        EngineLoop.RegisterScene("calibration-info", () =>
        {
            var camera = MainCamera();
            var canvas = Make("Canvas", null, new Vector3(0, 1, 2));
            canvas.AddComponent<Canvas>();
            var console = Child("Console", canvas).AddComponent<Text>();
            var view = Make("CalibrationInfoView");
            SetStdDevMaterials(Set(view.AddComponent<CalibrationInfoView>(), "console", console));
            Activate(camera, canvas, view);
        });
        EngineLoop.LoadScene("calibration-info");
    }

    /// <summary>
    /// The materials of the one, two and three standard deviation discs.
    /// </summary>
    static void SetStdDevMaterials(MonoBehaviour view)
    {
        for (var n = 1; n <= 3; n++)
            Set(view, $"stdDev{n}Material", new Material(Shader.Find("Unlit/Transparent")) {name = $"StdDev{n}"});
    }
}
