/*
 * Shows gaze quality for the list handed over by Show; each display mode first destroys this
 * object's children and then spawns one StimulusView per stimulus. Show and the A key draw the
 * point cloud plus accuracy and spread, matched against stored calibration results. R shows the
 * angle holding a percentile of samples, and P the share of samples within a fixed angle. Every
 * mode reads the same stored list, so switching keys redraws without new data.
 */
using System.Collections.Generic;
using Tobii.StreamEngine;
using Tobii.XR;
using UnityEngine;

public class GazeQualityView : MonoBehaviour
{
    [SerializeField]
    private GameObject stimulusPrefab;

    [SerializeField]
    private GameObject gazePointPrefab;

    /// <summary>
    /// Angle in degrees around each stimulus within which a sample counts as an inlier in the P
    /// view.
    /// </summary>
    [SerializeField]
    private float inlierThresholdDeg = 3f;

    /// <summary>
    /// Share of valid samples, in percent, that the R view's radius must contain.
    /// </summary>
    [SerializeField]
    private int inlierPercentile = 98;

    private List<GazeOnStimulus> _data = new List<GazeOnStimulus>();

    private void Start()
    {
        var collected = new List<GazeOnStimulus>();
        var data      = new GazeOnStimulus { StimulusPosition = new Vector3(0.5f, 0.5f, 2.0f) };

        for (var i = 0; i < 100; ++i)
            data.GazeRays.Add(CreateFakeGaze(timestamp: i));

        collected.Add(data);
    }

    private TobiiXR_GazeRay CreateFakeGaze(float timestamp)
    {
        return new TobiiXR_GazeRay
        { IsValid = true, Origin       = Vector3.zero, Direction  = Vector3.forward };
    }

    public void Show(List<GazeOnStimulus> stimuliData)
    {
        // Stores the reference, not a copy, so later key presses redraw this same list.
        _data = stimuliData;
        ShowPrecisionAndAccuracy();
    }

    void ShowPointCloud()
    {
        foreach (var gazeOnStimulus in _data)
        {
            var z = gazeOnStimulus.StimulusPosition.z;
            foreach (var gazeRay in gazeOnStimulus.GazeRays)
            {
                // Every valid sample is projected onto the plane at the stimulus depth and drawn
                // as a dot.
                if (!gazeRay.IsValid) continue;
                // Uses the stimulus z as plane depth, so every dot lies in the same plane as its
                // stimulus.
                var gazePosition = MathHelper.ProjectOnXYPlane(gazeRay.Origin, gazeRay.Direction, z);
                var visualPoint  = Instantiate(gazePointPrefab, transform);
                visualPoint.transform.localPosition = gazePosition;
            }
        }
    }

    void ShowPrecisionAndAccuracy()
    {
        DestroyChildren();
        ShowPointCloud();
        var calibrationResults = ConfigHelper.GetCalibrationResults();

        foreach (var stimulus in _data)
        {
            var stimulusView = Instantiate(stimulusPrefab, transform).GetComponent<StimulusView>();
            stimulusView.SetData(stimulus);

            tobii_calibration_stimulus_point_data_t? calibrationData = null;

            for (var i = 0; i < calibrationResults.stimulus_point_count; i++)
            {
                var calibrationPoint = calibrationResults.stimulus_points[i];

                // A calibration point within 0.1 units of the stimulus counts as the same point;
                // if several qualify the last one wins, and with none the view shows no bias or
                // precision.
                if ((StreamEngineDataMapper.GetUnityPositionFrom(calibrationPoint.point_xyz) - stimulus.StimulusPosition).magnitude < .1f)
                    calibrationData = calibrationPoint;
            }

            stimulusView.ShowPrecisionAndAccuracy(calibrationData);
        }
    }

    void ShowInlierPercentage()
    {
        DestroyChildren();
        foreach (var stimulus in _data)
        {
            var stimulusView = Instantiate(stimulusPrefab, transform).GetComponent<StimulusView>();
            stimulusView.SetData(stimulus);
            stimulusView.ShowInlierPercentage(inlierThresholdDeg);
        }
    }

    void ShowInlierRatio()
    {
        DestroyChildren();
        foreach (var stimulus in _data)
        {
            var stimulusView = Instantiate(stimulusPrefab, transform).GetComponent<StimulusView>();
            stimulusView.SetData(stimulus);
            stimulusView.ShowInlierRatio(inlierPercentile);
        }
    }

    void DestroyChildren()
    {
        // Destroy is deferred to the end of the frame, so destroying while iterating the transform
        // is allowed and the old objects vanish only after the new ones are spawned.
        foreach (Transform child in transform)
            Destroy(child.gameObject);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.R))
            ShowInlierRatio();

        if (Input.GetKeyDown(KeyCode.P))
            ShowInlierPercentage();

        if (Input.GetKeyDown(KeyCode.A))
            ShowPrecisionAndAccuracy();
    }
}
