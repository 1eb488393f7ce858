/*
 * Runs an eye-tracker calibration through the Stream Engine interop on a dedicated worker thread,
 * and reads back per-point calibration quality. Start launches the worker, which starts and clears
 * a calibration and then blocks on an auto-reset event. The main thread posts each request by
 * setting State to Collecting, Computing or Aborting and then signalling that event. Each wake-up
 * with Collecting sends one stimulus point; any other state ends the loop, after which the worker
 * either computes and applies a model or stops. GetCalibrationMetrics is static and separate from
 * the worker, converting the tracker's stimulus points into CalibrationPointData values.
 */
using System.Threading;
using System.Collections.Generic;
using UnityEngine;
using Tobii.StreamEngine;
using Tobii.XR;

namespace Tobii.Ocumen.Configuration
{
    /// <summary>
    /// The worker moves Starting to AwaitingStimulus and then alternates with Collecting. Computing
    /// leads to Succeeded and Aborting leads to Aborted. Failed is set only when starting or
    /// clearing the calibration fails.
    /// </summary>
    public enum CalibrationState
    {
        NotStarted,         // Nothing done yet
        Starting,           // State during startup
        AwaitingStimulus,   // Normal state, means that a Collect is accepted
        Collecting,         // A Collect is pending
        Computing,          // A Compute is pending
        Aborting,           // An Abort is pending
        Aborted,            // Final state if Aborted
        Failed,             // Final state if Failed
        Succeeded           // Final state if calibration is succeeded
    }

    /// <summary>
    /// Outcome is set only on the Computing path, so an abort leaves it at its previous value.
    /// </summary>
    public enum CalibrationOutcome
    {
        NotStarted,            // No calibration has been started yet
        FailedToComputeModel,  // Calibration has failed (action failed or aborted)     
        Succeeded              // Calibration has succeeded   
    }

    public class ConfigurationManager
    {
        public CalibrationState State { get; private set; }
        public CalibrationOutcome Outcome { get; private set; }


        /// <summary>
        /// The provider is cached on the first successful lookup. If the active provider is not a
        /// TobiiProvider, this logs an error, returns a default PositionGuideData and tries the
        /// lookup again on the next read.
        /// </summary>
        public PositionGuideData PositionGuideData
        {
            get
            {
                if (_tobiiProvider != null)
                {
                    return _tobiiProvider.PositionGuideData;

                }
                var provider = TobiiXR.Internal.Provider as TobiiProvider;
                _tobiiProvider = provider;
                if (provider == null)
                {
                    Debug.LogError("Can only get position guide data using Tobii Provider");
                    return new PositionGuideData();
                }

                return provider.PositionGuideData;
            }
        }


        private Thread _calibrationThread;

        // Fields accessed both by main thread and background thread.
        // Protected using _collectWaitHandle .
        private Vector3 _collectStimulusPosition;
        /// <summary>
        /// Each Set releases a single WaitOne and then resets itself, so one request gives the
        /// worker one loop pass. A Set made while no one is waiting stays signalled until the next
        /// WaitOne.
        /// </summary>
        private readonly AutoResetEvent _collectWaitHandle = new AutoResetEvent(false);
        // Guards the worker's state changes against an Abort or Compute requested meanwhile.
        private readonly object _stateLock = new object();

        private TobiiProvider _tobiiProvider;

        public void Start()
        {
            State = CalibrationState.Starting;
            // State is set to Starting before the thread exists, so callers polling State see
            // progress at once.
            _calibrationThread = new Thread(BackgroundThread);
            _calibrationThread.Start();
        }
        
        private void BackgroundThread()
        {
            var deviceHandle = GetDeviceHandle();

            Debug.Log("Starting calibration");
            var status = Interop.tobii_calibration_start(deviceHandle, tobii_enabled_eye_t.TOBII_ENABLED_EYE_BOTH);
            // A busy tracker gets its own message but ends the same way as any other start error.
            if (status == tobii_error_t.TOBII_ERROR_CALIBRATION_BUSY)
            {
                Debug.LogError("Another application is performing a calibration now");
                State = CalibrationState.Failed;
                return;
            }
            else if (status != tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                Debug.LogError("Error starting calibration: " + status);
                State = CalibrationState.Failed;
                return;
            }

            // Clear the previous calibration.

            status = Interop.tobii_calibration_clear(deviceHandle);
            if (status != tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                Debug.LogError("Error clearing calibration: " + status);
                // The calibration was already started here, so it is stopped before the worker
                // gives up.
                Interop.tobii_calibration_stop(deviceHandle);
                State = CalibrationState.Failed;
                return;
            }

            // An Abort requested while starting stays pending.
            lock (_stateLock) if (State == CalibrationState.Starting) State = CalibrationState.AwaitingStimulus;
            while (true)
            {
                _collectWaitHandle.WaitOne();
                // The loop ends on the first wake-up whose State is not Collecting, normally after
                // Compute or Abort.
                if (State != CalibrationState.Collecting) break;

                // Scales camera-local metres to millimetres and mirrors x to match the tracker's
                // axes. For example, (0.1, 0.2, 1.0) becomes (-100, 200, 1000).
                var stimulusPosition = _collectStimulusPosition * 1000.0f;
                stimulusPosition.x = -stimulusPosition.x;

                status = Interop.tobii_calibration_collect_data_3d(deviceHandle, stimulusPosition.x, stimulusPosition.y, stimulusPosition.z);
                if (status != tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    Debug.LogError("Failed to collect data");

                }

                // Returning to AwaitingStimulus even after a failed collect lets the caller keep
                // presenting targets; a failed point is only logged. An Abort or Compute requested
                // during the collect stays pending.
                lock (_stateLock) if (State == CalibrationState.Collecting) State = CalibrationState.AwaitingStimulus;
            }

            // The state read here is whatever the request that ended the loop set.
            switch (State)
            {
                case CalibrationState.Computing:
                    // We decided to compute a model, act on that.

                    status = Interop.tobii_calibration_compute_and_apply(deviceHandle);
                    if (status != tobii_error_t.TOBII_ERROR_NO_ERROR)
                    {
                        Debug.LogError("Failed to compute a model");
                        Outcome = CalibrationOutcome.FailedToComputeModel;
                    }
                    else
                    {

                        // Succeeded here means the tracker computed and applied a model from the
                        // points collected so far.
                        Outcome = CalibrationOutcome.Succeeded;

                    }




                    // Stop runs whether or not the compute succeeded. A failed stop is only
                    // logged, and State still becomes Succeeded, with Outcome holding the real
                    // result.
                    status = Interop.tobii_calibration_stop(deviceHandle);
                    if (status != tobii_error_t.TOBII_ERROR_NO_ERROR)
                    {
                        Debug.LogError("Failed to stop calibration");
                    }
                    Debug.Log("Calibration completed");
                    State = CalibrationState.Succeeded;
                    break;

                case CalibrationState.Aborting:
                    // We decided to abort, act on that.

                    status = Interop.tobii_calibration_stop(deviceHandle);
                    if (status != tobii_error_t.TOBII_ERROR_NO_ERROR)
                    {
                        Debug.LogError("Failed to stop calibration");
                    }
                    Debug.Log("Calibration aborted");
                    State = CalibrationState.Aborted;
                    break;


                // This branch is reached when the loop ended on any other state, such as
                // NotStarted after ResetState.
                default:
                    // Should not happen.
                    Debug.LogError("Illegal state transition: " + State);
                    break;
            }
        }

        //Collect a point relative to camera
        public void Collect(Transform transform)
        {
            // Collect is accepted only in AwaitingStimulus, so a second call made before the
            // worker finishes the previous point is dropped with a warning.
            if (State != CalibrationState.AwaitingStimulus)
            {
                Debug.LogWarning("Not ready to collect data");
                return;
            }

            // Expresses the target's world position in the camera's local frame. MultiplyPoint3x4
            // applies rotation, scale and translation without a projective divide.
            _collectStimulusPosition = CameraHelper.GetCameraTransform().worldToLocalMatrix.MultiplyPoint3x4(transform.position);

            // State must change before the event is signalled, because the worker checks State
            // immediately after waking.
            State = CalibrationState.Collecting;

            _collectWaitHandle.Set();
        }

        public void Abort()
        {
            // Abort can be called in any state. The lock keeps the worker's conditional updates
            // from replacing Aborting with AwaitingStimulus.
            lock (_stateLock) State = CalibrationState.Aborting;
            _collectWaitHandle.Set();
        }

        public void Compute()
        {
            // Compute works like Abort but leads the worker to compute and apply a model from the
            // collected points.
            lock (_stateLock) State = CalibrationState.Computing;
            _collectWaitHandle.Set();
        }

        public void ResetState()
        {
            // Only the two properties are reset; the worker thread and the device are left
            // untouched.
            Outcome = CalibrationOutcome.NotStarted;
            State = CalibrationState.NotStarted;
        }

        /// <summary>
        /// Reads the stimulus points stored in the tracker's current calibration. On an interop
        /// error it logs the message and returns an empty list.
        /// </summary>
        public static List<CalibrationPointData> GetCalibrationMetrics()
        {
            var metrics = new List<CalibrationPointData>();

            tobii_calibration_stimulus_points_t stimulusPoints;
            var error = Interop.tobii_calibration_stimulus_points_get(GetDeviceHandle(), out stimulusPoints);
            if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                Debug.LogError("Error getting calibration stimuli: " + Interop.tobii_error_message(error));
                return metrics;
            }

            for (int i = 0; i < stimulusPoints.stimulus_point_count; i++)
            {
                tobii_calibration_stimulus_point_data_t stimulusPoint = stimulusPoints.stimulus_points[i];
                // The tracker's point_xyz is converted into Unity coordinates by the shared
                // mapper.
                var point = StreamEngineDataMapper.GetUnityPositionFrom(stimulusPoint.point_xyz);

                var left = new CalibrationPointDataPerEye(stimulusPoint.left_status, stimulusPoint.left_bias,
                    stimulusPoint.left_precision);
                var right = new CalibrationPointDataPerEye(stimulusPoint.right_status, stimulusPoint.right_bias, stimulusPoint.right_precision);
                metrics.Add(new CalibrationPointData(point, left, right));
            }

            return metrics;
        }

        /// <summary>
        /// Looks up the provider on every call instead of using the cached field. It returns
        /// IntPtr.Zero, after logging, when the provider is not a TobiiProvider or no tracker is
        /// connected.
        /// </summary>
        static System.IntPtr GetDeviceHandle()
        {
            var provider = TobiiXR.Internal.Provider as TobiiProvider;
            if (provider == null)
            {
                Debug.LogError("This API is only available when using Tobii Provider");
                return System.IntPtr.Zero;
            }

            var deviceHandle = provider.InternalHandle.Device;
            if (deviceHandle == System.IntPtr.Zero) Debug.LogError("No eye tracker connected.");
            return deviceHandle;
        }
    }


    /// <summary>
    /// Holds per-eye quality for one stimulus point. The bias and precision values are stored
    /// exactly as the tracker returns them.
    /// </summary>
    public readonly struct CalibrationPointDataPerEye
    {
        public readonly bool Valid;
        public readonly bool Used;
        public readonly float BiasRad;
        public readonly float PrecisionRad;

        public CalibrationPointDataPerEye(tobii_calibration_stimulus_point_status_t status, float biasRad, float precisionRad)
        {
            // Valid covers both the USED and UNUSED statuses, and any other status gives false for
            // both flags. Used is true only for USED.
            Valid = status == tobii_calibration_stimulus_point_status_t.TOBII_CALIBRATION_STIMULUS_POINT_STATUS_USED ||
                status == tobii_calibration_stimulus_point_status_t.TOBII_CALIBRATION_STIMULUS_POINT_STATUS_UNUSED;
            Used = status == tobii_calibration_stimulus_point_status_t.TOBII_CALIBRATION_STIMULUS_POINT_STATUS_USED;
            BiasRad = biasRad;
            PrecisionRad = precisionRad;
        }
    }


    /// <summary>
    /// Pairs a stimulus point position in Unity coordinates with the quality data for each eye.
    /// </summary>
    public readonly struct CalibrationPointData
    {
        public readonly Vector3 Point;
        public readonly CalibrationPointDataPerEye Left;
        public readonly CalibrationPointDataPerEye Right;

        public CalibrationPointData(Vector3 point, CalibrationPointDataPerEye left, CalibrationPointDataPerEye right)
        {
            Point = point;
            Left = left;
            Right = right;
        }
    }

}
