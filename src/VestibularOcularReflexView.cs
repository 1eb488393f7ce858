/*
 * Moves a marker each frame to where the latest gaze ray, turned into world space with one of
 * three head poses, reaches the world plane z = 3, so the modes can be compared. A controller
 * trigger switches to the next mode and rewrites the label. The historic mode uses the head pose
 * at the gaze sample's timestamp, and the predicted mode uses the main camera's current pose. The
 * remaining mode uses the provider's local-to-world matrix.
 */
using System;
using Tobii.Ocumen.Common;
using Tobii.XR;
using TMPro;
using UnityEngine;

public class VestibularOcularReflexView : MonoBehaviour
{
    [SerializeField]
    private Transform gazeVisualizerTransform;

    private TMP_Text _text;

    private enum GazeSpace
    {
        FusedWithHistoric,
        FusedWithPredicted,
        FusedWithXFramesAgo,
    }

    /// <summary>
    /// Starts as FusedWithHistoric, the enum's first value.
    /// </summary>
    private GazeSpace _currentSpace;

    private void Awake()
    {
        _text = GetComponent<TMP_Text>();
        // Fills the label for the starting mode before the first trigger.
        SetSpaceText();
    }

    private void Update()
    {
        // The new mode already applies in this same frame.
        if (ControllerManager.Instance.AnyTriggerPressed())
        {
            // Next() wraps, so the cycling goes through all three values.
            _currentSpace = _currentSpace.Next();
            SetSpaceText();
        }

        var advancedData = TobiiXR.Advanced.LatestData;
        Vector3 gazeStart, gazeDirection;
        switch (_currentSpace)
        {
            case GazeSpace.FusedWithXFramesAgo:
                var tobiiProvider = TobiiXR.Internal.Provider as TobiiProvider;
                var m = tobiiProvider.GetLocalToWorldMatrix();
                gazeStart = m.MultiplyPoint(advancedData.GazeRay.Origin);
                gazeDirection = m.MultiplyVector(advancedData.GazeRay.Direction);
                break;

            case GazeSpace.FusedWithHistoric:
                // Without a head pose for that timestamp there is nothing to place; the marker stays.
                if (!TobiiXR.Advanced.TryGetLocalToWorldMatrixFor(advancedData.SystemTimestamp, out var m2)) return;
                gazeStart = m2.MultiplyPoint3x4(advancedData.GazeRay.Origin);
                gazeDirection = m2.MultiplyVector(advancedData.GazeRay.Direction);
                break;

            case GazeSpace.FusedWithPredicted:
                // Uses the camera's pose at the time of this Update, not at the gaze timestamp.
                var m3 = Camera.main.transform.localToWorldMatrix;
                gazeStart = m3.MultiplyPoint3x4(advancedData.GazeRay.Origin);
                gazeDirection = m3.MultiplyVector(advancedData.GazeRay.Direction);
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }

        // display as if 3 units away
        const float displayDistanceWorldUnits = 3f;
        // Places the marker where the ray reaches world z = 3. A ray that does not point along
        // world +z never reaches it, so the marker stays.
        if (gazeDirection.z <= 0f) return;
        // For start (0, 1.6, 0) and direction (0.1, 0, 1), the direction is scaled by 3, so the
        // marker lands at (0.3, 1.6, 3).
        gazeVisualizerTransform.position = gazeStart + gazeDirection / gazeDirection.z * (displayDistanceWorldUnits - gazeStart.z);
    }

    private void SetSpaceText()
    {
        _text.text = "Currently showing gaze ";
        switch (_currentSpace)
        {
            case GazeSpace.FusedWithXFramesAgo:
                _text.text += "fused with head pose X frames ago";
                break;
            case GazeSpace.FusedWithHistoric:
                _text.text += "fused with historic head pose";
                break;
            case GazeSpace.FusedWithPredicted:
                _text.text += "fused with predicted head pose";
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
