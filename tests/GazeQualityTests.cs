/*
 * Checks the gaze-quality views that follow the collect-gaze scene's dot pattern. The first test
 * calibrates the device through the native interop on one point, triggers a run and waits out the
 * pattern. It then switches between the accuracy, inlier-percentage and percentile-radius views
 * with A, P and R, reading each stimulus' label and sphere colour. The other tests build single
 * views from the scene's own prefab, fed with made-up rays toward a dot 2 m ahead, and check the
 * figures, colour limits and sphere sizes. Invalid rays are mixed in to show they are left out of
 * the figures.
 */
using System.Linq;
using System.Reflection;
using Tobii.StreamEngine;
using Tobii.XR;
using TMPro;
using UnityEngine;
using Xunit;

public class GazeQualityTests : EngineTest
{
    const string Quality = "Main Camera/Gaze Quality", Calibration = "Main Camera/Collect Gaze/Calibration";

    [Fact]
    public void TriggerRunsTheDotThroughThePatternAndPRASwitchTheViews()
    {
        // The gaze is atan(0.05) = 2.86° right of ahead; the device is calibrated on the centre dot only.
        Run("gaze 0.05 0 1");
        var device = ((TobiiProvider) TobiiXR.Internal.Provider).InternalHandle.Device;
        // Calibrating on the centre point alone means only the centre dot's label later carries
        // bias and precision lines.
        Interop.tobii_calibration_start(device, tobii_enabled_eye_t.TOBII_ENABLED_EYE_BOTH);
        Interop.tobii_calibration_collect_data_3d(device, 0, 0, 2000);
        Assert.Equal(tobii_error_t.TOBII_ERROR_NO_ERROR, Interop.tobii_calibration_compute_and_apply(device));
        Interop.tobii_calibration_stop(device);

        Scenes.Build("collect-gaze", new string[0]);
        Run("frames 5");
        // The calibration pivot stays hidden until a trigger starts a run.
        Assert.False(Find(Calibration + "/Calibration Pivot").activeSelf);
        Run("trigger", "frames 30");
        Assert.Equal("Follow the blue dot", Find(Calibration + "/Message").GetComponent<TMP_Text>().text);
        // 1600 frames outlast the whole dot pattern; after that the calibration object is hidden.
        Run("frames 1600");
        Assert.False(Find(Calibration).activeSelf);
        // The gaze (0.05, 0, 1) meets the plane 2 m ahead at x = 0.05·2 = 0.1.
        Assert.Contains(Find(Quality).GetComponentsInChildren<Transform>(), t => t.name == "Gaze Point(Clone)" && t.position == new Vector3(0.1f, 0, 2));

        // Dots at the centre, then 10° right, up, left and down: 2.86°, 7.14°, 10.40°, 12.86°, 10.40° off the gaze.
        var off = new[] {"2.86", "7.14", "10.40", "12.86", "10.40"};
        // All rays share one direction, so each standard deviation is 0 and the accuracy equals
        // the dot's offset.
        Assert.Equal(off.Select((a, i) => $"Accuracy: {a}\n1st std dev: 0.00" + (i == 0 ? "\n\nBias: 2.86\nPrecision: 0.00" : "")), Labels());

        Run("key P", "frames 2");
        // Only the centre dot's 2.86° offset falls inside the inlier threshold, giving 100% green
        // and 0% red for the rest.
        Assert.Equal(new[] {"100.0%", "0.0%", "0.0%", "0.0%", "0.0%"}, Labels());
        Assert.Equal(new[] {Color.green, Color.red, Color.red, Color.red, Color.red}, Colours());

        Run("key R", "frames 2");
        // The percentile radius is shown to one decimal and coloured by the limits tested below:
        // 2.86° is under 3 and green, 7.14° is under 8 and yellow, the rest are red.
        Assert.Equal(new[] {"2.9°", "7.1°", "10.4°", "12.9°", "10.4°"}, Labels());
        Assert.Equal(new[] {Color.green, Color.yellow, Color.red, Color.red, Color.red}, Colours());

        Run("key A", "frames 2");
        Assert.StartsWith("Accuracy: 12.86", Labels()[3]);

        // A second run shows its visuals again, a trigger during it starts no other, and the view
        // shows its own five points alone.
        Run("gaze 0 0 1", "trigger", "frames 30");
        Assert.True(Find(Calibration + "/Message").activeInHierarchy);
        Run("trigger", "frames 1600");
        Assert.Equal(new[] {"0.00", "10.00", "10.00", "10.00", "10.00"}, Labels().Select(l => l.Split('\n')[0].Substring(10)));
        Assert.False(Logged("[Exception]"));
    }

    [Fact]
    public void AccuracyIsTheMeanGazeOffsetAndSpreadTheRmsOfValidRays()
    {
        Scenes.Build("collect-gaze", new string[0]);
        // Rays 2° right and 2° left average onto the dot, so the accuracy is 0 while the spread is
        // 2°; the invalid 30° ray counts in neither.
        var view = View(Rays(1, 2f), Rays(1, -2f), Rays(1, 30f, false));
        view.ShowPrecisionAndAccuracy(null);
        Assert.Equal("Accuracy: 0.00\n1st std dev: 2.00", Label(view));
        Assert.Equal(Color.green, Colour(view));
        Assert.Equal(0.02f, view.transform.Find("Sphere").localScale.x, 4);

        // With only invalid rays, both figures come out NaN.
        view = View(Rays(2, 0f, false));
        view.ShowPrecisionAndAccuracy(null);
        Assert.Equal("Accuracy: NaN\n1st std dev: NaN", Label(view));
    }

    [Fact]
    public void InlierPercentageCountsValidRaysAndIsGreenAbove95YellowAbove50ElseRed()
    {
        Scenes.Build("collect-gaze", new string[0]);
        // 96 of 100 valid rays lie within 3° of the dot.
        var view = View(Rays(96, 1f), Rays(4, 5f));
        view.ShowInlierPercentage(3f);
        Assert.Equal(("96.0%", Color.green), (Label(view), Colour(view)));
        // The sphere's diameter spans 3° either side at the stimulus' 2 m.
        Assert.Equal(2 * Mathf.Tan(3f * Mathf.Deg2Rad) * 2, view.transform.Find("Sphere").localScale.x, 4);

        // Exactly 95% is yellow, so green needs more than 95%.
        view = View(Rays(95, 1f), Rays(5, 5f));
        view.ShowInlierPercentage(3f);
        Assert.Equal(("95.0%", Color.yellow), (Label(view), Colour(view)));

        // The 100 invalid rays are left out of the denominator: 50 of 100 valid is 50%, red
        // because yellow needs more than 50%.
        view = View(Rays(50, 1f), Rays(50, 5f), Rays(100, 1f, false));
        view.ShowInlierPercentage(3f);
        Assert.Equal(("50.0%", Color.red), (Label(view), Colour(view)));
    }

    [Fact]
    public void PercentileRadiusIsThe98thOf100ValidAnglesAndIsGreenUnder3YellowUnder8ElseRed()
    {
        Scenes.Build("collect-gaze", new string[0]);
        // Sorted, the 98th of 100 valid angles is still 1°; the two 10° rays and the invalid ones
        // do not move it.
        var view = View(Rays(98, 1f), Rays(2, 10f), Rays(50, 20f, false));
        view.ShowInlierRatio(98);
        Assert.Equal(("1.0°", Color.green), (Label(view), Colour(view)));
        Assert.Equal(2 * Mathf.Tan(1f * Mathf.Deg2Rad) * 2, view.transform.Find("Sphere").localScale.x, 4);

        // With 97 rays at 1°, the 98th angle is the first of the 5° rays.
        view = View(Rays(97, 1f), Rays(3, 5f));
        view.ShowInlierRatio(98);
        Assert.Equal(("5.0°", Color.yellow), (Label(view), Colour(view)));

        view = View(Rays(97, 1f), Rays(3, 10f));
        view.ShowInlierRatio(98);
        Assert.Equal(("10.0°", Color.red), (Label(view), Colour(view)));

        // A percentile below one sample reads the smallest angle; without valid rays there is none.
        view = View(Rays(10, 1f));
        view.ShowInlierRatio(5);
        Assert.Equal("1.0°", Label(view));
        view = View(Rays(3, 1f, false));
        view.ShowInlierRatio(98);
        Assert.Equal(("NOT VALID", Color.red), (Label(view), Colour(view)));
    }

    /// <summary>
    /// Index i is taken as the i-th dot of the pattern.
    /// </summary>
    string[] Labels() => Find(Quality).GetComponentsInChildren<StimulusView>().Select(Label).ToArray();

    Color[] Colours() => Find(Quality).GetComponentsInChildren<StimulusView>().Select(Colour).ToArray();

    static string Label(StimulusView view) => view.GetComponentInChildren<TMP_Text>().text;

    static Color Colour(StimulusView view) => view.transform.Find("Sphere").GetComponent<MeshRenderer>().sharedMaterial.color;

    /// <summary>
    /// The scene's stimulus prefab shown for a dot 2 m ahead with these rays.
    /// </summary>
    static StimulusView View(params TobiiXR_GazeRay[][] rays)
    {
        var quality = Find(Quality).GetComponent<GazeQualityView>();
        // The prefab field is private, so it is read by reflection.
        var prefab = (GameObject) typeof(GazeQualityView).GetField("stimulusPrefab", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(quality);
        // Instantiated under the quality view like the scene's own stimuli.
        var view = UnityEngine.Object.Instantiate(prefab, quality.transform).GetComponent<StimulusView>();
        view.SetData(new GazeOnStimulus {StimulusPosition = new Vector3(0, 0, 2), GazeRays = rays.SelectMany(r => r).ToList()});
        return view;
    }

    /// <summary>
    /// Rays from the head turned this many degrees right of the dot.
    /// </summary>
    static TobiiXR_GazeRay[] Rays(int count, float degrees, bool valid = true) => Enumerable.Repeat(
        new TobiiXR_GazeRay {IsValid = valid, Origin = Vector3.zero, Direction = Quaternion.Euler(0, degrees, 0) * Vector3.forward}, count).ToArray();
}
