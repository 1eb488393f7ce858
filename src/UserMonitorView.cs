/*
 * Updates a status panel every frame with the eye tracking state, a fixed "Good" noise line, and
 * the percentage of time both eyes were blinking since the first valid gaze. The percentage is
 * shown in red, orange or green depending on its range. The Reset button clears the accumulated
 * blink time and restarts measurement at the next valid gaze.
 */
using System;
using Tobii.XR;
using UnityEngine;
using UnityEngine.UI;

public class UserMonitorView : MonoBehaviour {
    private Text _values;
    private Button _reset;

    /// <summary>
    /// Until a valid gaze arrives, Update returns early and the panel text stays as it was.
    /// </summary>
    private bool _firstGazeDetected;
    private float _accumulatedBlinkTime;
    private float _firstTimestamp;
    private float _lastTimestamp;

    private void Awake() {
        _values = transform.Find("Content/Values").GetComponent<Text>();
        _reset = transform.Find("Content/Reset").GetComponent<Button>();
        _reset.onClick.AddListener(Reset);

        _values.text = string.Empty;
    }

    private void Reset() {
        _accumulatedBlinkTime = 0.0f;
        // Clearing this flag makes the next valid gaze reset both timestamps, so elapsed time
        // restarts at that point.
        _firstGazeDetected = false;
    }

    private void Update() {
        var data = TobiiXR.GetEyeTrackingData(TobiiXR_TrackingSpace.Local);

        if (!_firstGazeDetected) {
            if (!data.GazeRay.IsValid) return;

            // Record initial gaze.
            _lastTimestamp = _firstTimestamp = data.Timestamp;
            _firstGazeDetected = true;
        }

        // Accumulate blink time.
        if (data.IsLeftEyeBlinking && data.IsRightEyeBlinking) {
            // The time since the previous sample is counted as blink time whenever both eyes
            // report blinking in the current sample.
            _accumulatedBlinkTime += data.Timestamp - _lastTimestamp;
        }

        string ToColor(string value, string color) {
            return $"<color={color}>{value}</color>";
        }

        string ToPercentage(float percentage, string color) {
            return ToColor($"{percentage:0.0}%", color);
        }

        var text = new System.Collections.Generic.List<string>();

        // Eye tracking state
        text.Add(data.GazeRay.IsValid
            ? ToColor("Tracking", "green")
            : ToColor("Not detected", "red"));

        // Noise
        text.Add(ToColor("Good", "green"));

        // Blinks
        // On the first frame no time has elapsed, so no blink share yet: 0.
        var elapsed = data.Timestamp - _firstTimestamp;
        // For example, 3 s of blinking over 60 s gives 5.0%, which shows in green.
        var blinkPercentage = elapsed > 0.0f ? 100.0f * _accumulatedBlinkTime / elapsed : 0.0f;
        text.Add(ToPercentage(blinkPercentage, BlinkPercentageToColor(blinkPercentage)));

        _values.text = string.Join(Environment.NewLine, text);

        // Each frame stores its timestamp, which becomes the start of the next frame's blink
        // interval.
        _lastTimestamp = data.Timestamp;
    }

    /// <summary>
    /// Below 0.5% is red, 0.5% to under 0.8% is orange, 0.8% to 20% is green, and above 20% is red.
    /// For example, 0.6 gives orange.
    /// </summary>
    private static string BlinkPercentageToColor(float percentage) {
        if (percentage < 0.5f) return "red";
        if (percentage < 0.8f) return "orange";

        if (percentage > 20.0f) return "red";
        return "green";
    }
}
