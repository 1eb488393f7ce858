/*
 * Reaches the Stream Engine device behind the TobiiXR provider. Both helpers log a failure but
 * still return a value, a zero handle or whatever the query left in the results, so callers carry
 * on.
 */
using Tobii.StreamEngine;
using Tobii.XR;
using UnityEngine;

internal static class ConfigHelper
{
    internal static tobii_calibration_stimulus_points_t GetCalibrationResults()
    {
        var err = Interop.tobii_calibration_stimulus_points_get(GetDeviceHandle(), out var calibrationResults);
        if (err != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.LogError($"Error getting calibration stimuli: {Interop.tobii_error_message(err)}");
        }

        return calibrationResults;
    }

    internal static System.IntPtr GetDeviceHandle()
    {
        // Other providers expose no Stream Engine device, so a zero handle is returned after
        // logging.
        if (!(TobiiXR.Internal.Provider is TobiiProvider provider))
        {
            Debug.LogError($"Can only handle calibrations using Tobii Provider");
            return System.IntPtr.Zero;
        }

        var deviceHandle = provider.InternalHandle.Device;
        if (deviceHandle == System.IntPtr.Zero)
        {
            Debug.LogError($"No eye tracker connected.");
        }

        return deviceHandle;
    }
}
