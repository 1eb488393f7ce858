/*
 * Draws one stimulus of a collection run as a labelled sphere and computes its quality figures
 * from the valid gaze rays. SetData must run first: it stores the samples and places the object at
 * the stimulus position, facing away from its parent's origin. Each Show method then rewrites the
 * label and sphere with one of three results: angular accuracy and spread, the share of rays
 * inside a fixed angle, or the angle holding a percentile of rays.
 */
using System.Collections.Generic;
using System.Linq;
using Tobii.StreamEngine;
using TMPro;
using Tobii.XR;
using UnityEngine;

public class StimulusView : MonoBehaviour
{
    private TMP_Text _label;
    private Transform _sphereTransform;
    private Material _sphereMaterial;
    private GazeOnStimulus _data;

    private void Awake()
    {
        _label = GetComponentInChildren<TMP_Text>();
        _sphereTransform = transform.Find("Sphere");
        // Renderer.material returns this renderer's own material instance, so recolouring one view
        // leaves the others unchanged.
        _sphereMaterial = _sphereTransform.GetComponent<MeshRenderer>().material;
    }

    public void SetData(GazeOnStimulus data)
    {
        _data = data;
        var t = transform;
        t.localPosition = data.StimulusPosition;
        var quat = t.localRotation;
        // Facing from the parent origin toward the stimulus makes the sphere's x and y scale lie
        // across the line of sight.
        quat.SetLookRotation(t.localPosition);
        t.localRotation = quat;
    }

    public void ShowPrecisionAndAccuracy(tobii_calibration_stimulus_point_data_t? calibrationData)
    {
        _sphereTransform.localScale = new Vector3(.02f, .02f, .02f);
        _sphereMaterial.color = Color.green;

        var gazeRays = _data.GazeRays.Where(x => x.IsValid).ToList();

        var meanDirection = Vector3.zero;
        var meanOrigin = Vector3.zero;

        foreach (var gazeRay in gazeRays)
        {
            meanDirection += gazeRay.Direction;
            meanOrigin += gazeRay.Origin;
        }

        meanDirection /= gazeRays.Count;
        meanOrigin /= gazeRays.Count;

        var distance = _data.StimulusPosition.z;
        // The mean ray is projected, not the projected points averaged; the result is compared at
        // the stimulus depth.
        var meanGazePosition = MathHelper.ProjectOnXYPlane(meanOrigin, meanDirection, distance);

        // Vector3.Angle between the two position vectors measures the error in degrees at the
        // origin of the parent space.
        var angularError = Vector3.Angle(_data.StimulusPosition, meanGazePosition);

        var sum = 0f;
        foreach (var gazeRay in gazeRays)
        {
            var fixation = MathHelper.ProjectOnXYPlane(gazeRay.Origin, gazeRay.Direction, distance);
            var angle = Vector3.Angle(meanGazePosition, fixation);
            sum += angle * angle;
        }

        // Root mean square of each projected sample's angle from the mean gaze point, in degrees.
        var stdDev = Mathf.Sqrt(sum / gazeRays.Count);
        _label.text = $"Accuracy: {angularError:F2}\n1st std dev: {stdDev:F2}";

        if (calibrationData != null)
        {
            var data = calibrationData.Value;
            // The calibration values come in radians, and only the left eye's values are shown.
            _label.text += $"\n\nBias: {data.left_bias * Mathf.Rad2Deg:F2}\nPrecision: {data.left_precision * Mathf.Rad2Deg:F2}";
        }
    }

    public void ShowInlierPercentage(float radiusDeg)
    {
        // Half-width in world units of the given angle at this object's distance from the world
        // origin; 3 degrees at 2 units gives about 0.105, so x and y are scaled to about 0.21
        // while z is kept.
        var sphereRadiusUnits = Mathf.Tan(radiusDeg * Mathf.Deg2Rad) * transform.position.magnitude;
        var scale = _sphereTransform.localScale;
        scale.x = scale.y = 2 * sphereRadiusUnits;
        _sphereTransform.localScale = scale;

        var gazeRays = _data.GazeRays.Where(x => x.IsValid).ToList();
        var inlier = 0;
        foreach (var gazeRay in gazeRays)
        {
            // Like the accuracy view, this counts valid rays only; it measures the angle from
            // each ray's own origin.
            if (Vector3.Angle(_data.StimulusPosition - gazeRay.Origin, gazeRay.Direction) < radiusDeg)
                inlier++;
        }

        // With no valid rays this is 0/0, which yields NaN, fails both tests below and leaves the
        // sphere red.
        var inlierPercent = 100f * inlier / gazeRays.Count;
        _label.text = $"{inlierPercent:F1}%";

        // 96 inliers out of 100 is green; exactly 95 percent is yellow because the tests are
        // strict.
        if (inlierPercent > 95f)
        {
            _sphereMaterial.color = Color.green;
        }
        else if (inlierPercent > 50f)
        {
            _sphereMaterial.color = Color.yellow;
        }
        else
        {
            _sphereMaterial.color = Color.red;
        }
    }

    public void ShowInlierRatio(int percentile)
    {
        // For 100 valid samples at 98, the index is 98 and the value read is the 98th smallest
        // angle. A percentile small enough that the index is 0 reads the smallest.
        var gazeRays = _data.GazeRays.Where(x => x.IsValid).ToList();
        var percentileIndex = (int)(gazeRays.Count * (percentile / 100f));
        var angles = new List<float>();

        foreach (var gazeRay in gazeRays)
        {
            var angle = Vector3.Angle(_data.StimulusPosition - gazeRay.Origin, gazeRay.Direction);
            angles.Add(angle);
        }

        angles.Sort();
        // Without valid samples there is no radius to show.
        if (angles.Count == 0)
        {
            _label.text = "NOT VALID";
            _sphereMaterial.color = Color.red;
            return;
        }
        var radius = angles[Mathf.Max(percentileIndex, 1) - 1];

        var sphereRadiusUnits = Mathf.Tan(radius * Mathf.Deg2Rad) * transform.position.magnitude;
        var scale = _sphereTransform.localScale;
        scale.x = scale.y = 2 * sphereRadiusUnits;
        _sphereTransform.localScale = scale;

        _label.text = $"{radius:F1}°";

        // Thresholds are in degrees: 2.9 is green, 3 to just under 8 is yellow, and 8 and above is
        // red.
        if (radius < 3)
        {
            _sphereMaterial.color = Color.green;
        }
        else if (radius < 8)
        {
            _sphereMaterial.color = Color.yellow;
        }
        else
        {
            _sphereMaterial.color = Color.red;
        }
    }
}
