/*
 * Shows the eye tracker's stored calibration: a text panel with lens configuration, calibration id
 * and enabled eye, and three nested flat discs for each stored stimulus point. The discs sit in
 * front of the main camera and are sized from that point's left-eye precision and bias. Pressing S
 * redraws from freshly read results, and pressing C runs a one-point calibration straight ahead.
 * Both paths get the device handle through ConfigHelper, and the discs are children of the camera,
 * so they stay fixed in view.
 */
using System.Text;
using Tobii.StreamEngine;
using Tobii.XR;
using UnityEngine;
using UnityEngine.UI;

public class CalibrationInfoView : MonoBehaviour
{
    [SerializeField]
    private Text console;

    /// <summary>
    /// Material of the innermost disc, which is scaled by one precision plus bias; the next two
    /// fields serve the discs at two and three times the precision.
    /// </summary>
    [SerializeField]
    private Material stdDev1Material;

    [SerializeField]
    private Material stdDev2Material;

    [SerializeField]
    private Material stdDev3Material;

    private void Start()
    {
        ShowCalibrationResult();
    }

    private void Update()
    {
        // C only recalibrates; the discs stay as they were until S is pressed.
        if (Input.GetKeyDown(KeyCode.C))
            Calibrate();

        if (Input.GetKeyDown(KeyCode.S))
            ShowCalibrationResult();
    }

    private void PrintMetadataToConsole()
    {
        var deviceHandle = ConfigHelper.GetDeviceHandle();

        // Kept when the query returns any error, so a device without this setting still prints a
        // line.
        var enabledEyeResult = "Not Supported";
        if (Interop.tobii_get_enabled_eye(deviceHandle, out var enabledEye) == tobii_error_t.TOBII_ERROR_NO_ERROR)
            enabledEyeResult = enabledEye.ToString();

        // These three are printed straight from their out values, with no status-based fallback
        // like the enabled eye's.
        Interop.tobii_lens_configuration_writable(deviceHandle, out var lensConfigurationWritable);
        Interop.tobii_get_lens_configuration(deviceHandle, out var lensConfig);
        Interop.tobii_get_state_uint32(deviceHandle, tobii_state_t.TOBII_STATE_CALIBRATION_ID, out var calibrationId);

        var sb = new StringBuilder();
        sb.AppendLine($"Lens config left: X {lensConfig.left_xyz.x,5:0.00} mm, Y {lensConfig.left_xyz.y,5:0.00} mm, Z {lensConfig.left_xyz.z,5:0.00} mm");
        sb.AppendLine($"Lens config right: X {lensConfig.right_xyz.x,5:0.00} mm, Y {lensConfig.right_xyz.y,5:0.00} mm, Z {lensConfig.right_xyz.z,5:0.00} mm");

        sb.AppendLine($"Lens config writable: {(lensConfigurationWritable == tobii_lens_configuration_writable_t.TOBII_LENS_CONFIGURATION_WRITABLE ? "true" : "false")}");
        sb.AppendLine("Calibration id: " + calibrationId);
        sb.AppendLine("Enabled eye: " + enabledEyeResult);

        console.text = sb.ToString();
    }

    private void ShowCalibrationResult()
    {
        PrintMetadataToConsole();

        var calibrationData = ConfigHelper.GetCalibrationResults();

        // Discs are placed in the main camera's local space, because the stimulus positions are
        // used as local positions under it.
        var hmd = Camera.main.transform;
        for (var i = 0; i < calibrationData.stimulus_point_count; i++)
        {
            var point = calibrationData.stimulus_points[i];
            var pointPosition = StreamEngineDataMapper.GetUnityPositionFrom(point.point_xyz);
            var pointDirection = pointPosition.normalized;

            // Diameter of a disc whose edge is the given angle off its centre at the point's
            // distance, using left-eye values in radians; for precision 0.01, bias 0.02 and a
            // distance of 2 units, 2 * tan(0.03) * 2 gives about 0.12.
            var stdDev1Scale = 2f * Mathf.Tan(point.left_precision + point.left_bias) * pointPosition.magnitude;
            var stdDev2Scale = 2f * Mathf.Tan(2 * point.left_precision + point.left_bias) * pointPosition.magnitude;
            var stdDev3Scale = 2f * Mathf.Tan(3 * point.left_precision + point.left_bias) * pointPosition.magnitude;

            var calibratedPoint = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            calibratedPoint.transform.SetParent(hmd, false);
            calibratedPoint.transform.localPosition = pointPosition;
            // The 0.001 z scale flattens the sphere into a disc, and LookAt turns that flat face
            // toward the camera.
            calibratedPoint.transform.localScale = new Vector3(stdDev1Scale, stdDev1Scale, 0.001f);
            calibratedPoint.transform.LookAt(hmd);
            calibratedPoint.GetComponent<MeshRenderer>().material = stdDev1Material;

            var calibratedPoint2 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            calibratedPoint2.transform.SetParent(hmd, false);
            // Each larger disc is pushed 0.001 units farther along the view direction, so the
            // smaller discs in front stay visible instead of fighting for depth.
            calibratedPoint2.transform.localPosition = pointPosition + pointDirection * 0.001f;
            calibratedPoint2.transform.localScale = new Vector3(stdDev2Scale, stdDev2Scale, 0.001f);
            calibratedPoint2.transform.LookAt(hmd);
            calibratedPoint2.GetComponent<MeshRenderer>().material = stdDev2Material;

            var calibratedPoint3 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            calibratedPoint3.transform.SetParent(hmd, false);
            calibratedPoint3.transform.localPosition = pointPosition + pointDirection * 0.002f;
            calibratedPoint3.transform.localScale = new Vector3(stdDev3Scale, stdDev3Scale, 0.001f);
            calibratedPoint3.transform.LookAt(hmd);
            calibratedPoint3.GetComponent<MeshRenderer>().material = stdDev3Material;
        }
    }

    private void Calibrate()
    {
        // One target straight ahead, passed as x, y, z to the 3D data collection; no other point
        // is collected.
        var target = new Vector3(0f, 0f, 2000);
        var deviceHandle = ConfigHelper.GetDeviceHandle();

        Debug.Log($"Starting calibration");
        // Start must precede clear and data collection, and both exit paths below end with a stop
        // call.
        Interop.tobii_calibration_start(deviceHandle, tobii_enabled_eye_t.TOBII_ENABLED_EYE_BOTH);
        Interop.tobii_calibration_clear(deviceHandle);

        if (Interop.tobii_calibration_collect_data_3d(deviceHandle, target.x, target.y, target.z) != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.LogError($"Failed to collect data");
            Interop.tobii_calibration_stop(deviceHandle);
            return;
        }

        // A failed compute is only logged, and execution still reaches the stop call.
        if (Interop.tobii_calibration_compute_and_apply(deviceHandle) != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.LogError($"Failed to compute a model");
        }

        Interop.tobii_calibration_stop(deviceHandle);
        Debug.Log($"Calibration completed");
    }
}
