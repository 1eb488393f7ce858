/*
 * Runs a gaze-collection session when a controller trigger is pressed. It shows an instruction
 * message, then moves a dot through each entry of the configured pattern, recording local-space
 * gaze rays for one second at every stop, and finally passes the whole list to the quality view.
 * RunCollection waits on MoveCalibrationPoint for each point, which in turn waits on
 * CollectStimulus, so only one point is handled at a time. The coroutines share _currentPointIndex
 * and _collected, and _runCollectionCoroutine doubles as the busy flag that blocks a second run.
 * Awake expects a child named Calibration holding Background, Message and Calibration Pivot, with
 * a Point inside the pivot.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Tobii.XR;
using UnityEngine;
using UnityEngine.Serialization;

public class CollectGazeView : MonoBehaviour
{
    /// <summary>
    /// Entries are visited in order, one stop each; an empty array ends the run right after the
    /// ready phase and hands over an empty list.
    /// </summary>
    [Header("Calibration Customization")]
    [SerializeField]
    [Tooltip("The number of calibration points and their pattern. Points are positioned at 2 metres from the camera, and the angle from center and the angular offset around center (counter-clockwise, starting from right hand side) is customizable.")]
    private CalibrationPoint[] calibrationPattern;

    /// <summary>
    /// Movement time is the rotation angle divided by this speed, so 10 degrees at 5 degrees/second
    /// takes 2 seconds.
    /// </summary>
    [SerializeField]
    [Tooltip("The speed in degrees/second at which the point moves to the next location.")]
    private float pointMovementSpeed = 5f;

    /// <summary>
    /// Sampled at elapsed/total time and used as the lerp factor, so its shape sets the easing.
    /// </summary>
    [SerializeField]
    [Tooltip("The animation curve of the point movement; controls acceleration of the point movement.")]
    private AnimationCurve movementAnimationCurve;

    [SerializeField]
    [Tooltip("Displays circles at 5 degree increments from the center.")]
    private bool displayDebugLines;

    /// <summary>
    /// Receives the collected list at the end of each run.
    /// </summary>
    [SerializeField]
    private GazeQualityView gazeQualityView;

    private const string InstructionsMessageText = "Follow the blue dot";

    /// <summary>
    /// Phase lengths in real-time seconds; each stop costs its movement time plus a 0.5 s settle
    /// plus 1 s of sampling.
    /// </summary>
    private const float DisplayInstructionsDuration = 3f, UserGettingReadyDuration = 1f, StimulusDuration = 1f, TimeDelayBeforeCollectingData = .5f;

    private GameObject   _calibrationParent, _background, _message, _calibrationPointPivot;
    private Transform    _calibrationPointTransform;
    private int          _currentPointIndex;
    private Coroutine    _dataCollectionCoroutine;
    private Coroutine    _runCollectionCoroutine;
    private readonly GazeCollector _gazeCollector = new GazeCollector();
    private TMP_Text     _instructionsText;
    private Transform _calibrationTransform;

    [System.Serializable]
    private struct CalibrationPoint
    {
        [Tooltip("The angle radiating outwards from the Z axis (forward direction) of the camera.")]
        public float angleFromCenter;

        [Tooltip("The angle of rotation around the Z axis (forward direction) of the camera, with 0 degrees to the right and 180 degrees to the left.")]
        public float angularOffsetAroundCenter;

        public CalibrationPoint(float angleFromCenter, float angularOffsetAroundCenter)
        {
            this.angleFromCenter              = angleFromCenter;
            this.angularOffsetAroundCenter = angularOffsetAroundCenter;
        }
    }

    /// <summary>
    /// Each run starts a new list, so the quality view shows that run's samples alone.
    /// </summary>
    List<GazeOnStimulus> _collected = new List<GazeOnStimulus>();

    private void Awake()
    {
        // A missing child makes the chained .gameObject access throw here.
        _calibrationTransform        = transform.Find("Calibration");
        _calibrationParent         = _calibrationTransform.gameObject;
        _background                = _calibrationTransform.Find("Background").gameObject;
        _message                   = _calibrationTransform.Find("Message").gameObject;
        _calibrationPointPivot     = _calibrationTransform.Find("Calibration Pivot").gameObject;
        _calibrationPointTransform = _calibrationPointPivot.transform.Find("Point");
        _instructionsText          = _message.GetComponentInChildren<TMP_Text>();
        // Starts hidden; only RunCollection shows the visuals.
        HideCalibrationVisuals();
    }

    private void Update()
    {
        // A trigger press starts a run unless one is still running, so runs never share
        // _currentPointIndex.
        if (ControllerManager.Instance.AnyTriggerPressed() && _runCollectionCoroutine == null)
            _runCollectionCoroutine = StartCoroutine(RunCollection());
    }

    /// <summary>
    /// Disabling stops the run, so the handle is cleared to let a trigger start one after re-enable.
    /// </summary>
    private void OnDisable()
    {
        _runCollectionCoroutine = null;
    }

    private IEnumerator MoveCalibrationPoint()
    {
        // Describes the target rotation in terms of spherical coordinates. Used to lerp the point during the calibration run.
        var r        = calibrationPattern[_currentPointIndex].angleFromCenter;
        var theta  = calibrationPattern[_currentPointIndex].angularOffsetAroundCenter;
        // phi is the yaw share and psi the pitch share of the tilt; for r 10 and theta 90, phi is
        // 0 and psi is 10, giving Euler(-10, 0, 0), a tilt up by 10 degrees, while theta 0 gives
        // Euler(0, 10, 0), 10 degrees to the right.
        var phi    = r * Mathf.Cos(theta    * Mathf.Deg2Rad);
        var psi    = r * Mathf.Sin(theta    * Mathf.Deg2Rad);
        // psi is negated because a positive rotation about Unity's x axis pitches the forward
        // direction down.
        var targetRotation = Quaternion.Euler(new Vector3(-psi, phi, 0));

        // Move point to next position.
        var elapsedTime      = 0f;
        var startRotation    = _calibrationPointPivot.transform.localRotation;
        // The start is whatever rotation the pivot holds, so each move begins from the previous
        // stop; a zero angle gives zero time and goes straight to collection.
        var totalRotationAngle = Quaternion.Angle(startRotation, targetRotation);
        var totalTime        = totalRotationAngle / pointMovementSpeed;

        while (elapsedTime < totalTime)
        {
            // Unscaled time keeps the movement going when Time.timeScale is changed.
            elapsedTime += Time.unscaledDeltaTime;
            var curveTime      = movementAnimationCurve.Evaluate(elapsedTime / totalTime);
            var lerpedRotation = Quaternion.Lerp(startRotation, targetRotation, curveTime);

            _calibrationPointPivot.transform.localRotation = lerpedRotation;
            yield return null;
        }

        // The handle is kept while collection runs and is cleared by CollectStimulus itself.
        _dataCollectionCoroutine = StartCoroutine(CollectStimulus());
        yield return _dataCollectionCoroutine;
    }

    private IEnumerator CollectStimulus()
    {
        // Samples begin 0.5 s after the dot stops, so frames of the eyes moving onto it fall
        // outside the window.
        yield return new WaitForSecondsRealtime(TimeDelayBeforeCollectingData);
        var start = Time.realtimeSinceStartup;
        // Read once because the dot does not move during sampling; stored in Calibration-local
        // space, which StimulusView applies as its local position.
        var stimulusPosition = _calibrationTransform.InverseTransformPoint(_calibrationPointTransform.position);

        var stimulus = new GazeOnStimulus
                       {
                           StimulusPosition = stimulusPosition, GazeRays = new List<TobiiXR_GazeRay>()
                       };

        // One ray per frame for a second of real time, so the sample count follows the frame rate,
        // about 90 at 90 fps; invalid rays are stored too and filtered later.
        while (Time.realtimeSinceStartup - start < StimulusDuration)
        {
            var gaze = TobiiXR.GetEyeTrackingData(TobiiXR_TrackingSpace.Local);
            stimulus.GazeRays.Add(gaze.GazeRay);
            yield return null;
        }

        _collected.Add(stimulus);
        _dataCollectionCoroutine = null;
    }

    private IEnumerator RunCollection()
    {
        _collected = new List<GazeOnStimulus>();
        _calibrationParent.SetActive(true);
        ShowCalibrationBackground();
        Debug.Log("Displaying Instructions.");
        ShowMessage(InstructionsMessageText);
        yield return new WaitForSecondsRealtime(DisplayInstructionsDuration);

        Debug.Log("User Getting Ready.");
        HideMessage();
        ShowCalibrationPoint();
        yield return new WaitForSecondsRealtime(UserGettingReadyDuration);

        Debug.Log("Starting Calibration.");
        _currentPointIndex = 0;
        while (_currentPointIndex < calibrationPattern.Length)
        {
            // Waiting on each move keeps _currentPointIndex fixed until that point's collection
            // has finished.
            yield return StartCoroutine(MoveCalibrationPoint());
            _currentPointIndex++;
        }

        HideCalibrationPoint();
        // Deactivates the whole Calibration object; the next run activates it again.
        ResetView();
        gazeQualityView.Show(_collected);
        _runCollectionCoroutine = null;
    }

    private void ShowCalibrationBackground()
    {
        _background.SetActive(true);
    }

    private void HideCalibrationBackground()
    {
        _background.SetActive(false);
    }

    private void ShowCalibrationPoint()
    {
        _calibrationPointPivot.SetActive(true);
    }

    private void HideCalibrationPoint()
    {
        _calibrationPointPivot.SetActive(false);
    }

    private void ShowMessage(string text)
    {
        _instructionsText.text = text;
        _message.SetActive(true);
    }

    private void HideMessage()
    {
        _message.SetActive(false);
        _instructionsText.text = string.Empty;
    }

    private void HideCalibrationVisuals()
    {
        HideMessage();
        HideCalibrationPoint();
        HideCalibrationBackground();
    }

    private void ResetView()
    {
        HideCalibrationVisuals();
        _currentPointIndex                          = -1;
        // Returning the pivot to identity makes the next run's first move start from straight
        // ahead.
        _calibrationPointPivot.transform.localRotation = Quaternion.identity;
        _calibrationParent.SetActive(false);
    }
}

public class GazeCollector
{
    List<GazeOnStimulus> _collected = new List<GazeOnStimulus>();

    public void Collect(Transform stimulus, TobiiXR_EyeTrackingData gaze)
    {
        _collected.Add(new GazeOnStimulus { StimulusPosition = stimulus.position });
    }
}

/// <summary>
/// One stop of a run: the dot's position in Calibration-local space and the gaze rays sampled while
/// it was shown, in sampling order.
/// </summary>
public class GazeOnStimulus
{
    public Vector3 StimulusPosition;
    public List<TobiiXR_GazeRay> GazeRays = new List<TobiiXR_GazeRay>();
}
