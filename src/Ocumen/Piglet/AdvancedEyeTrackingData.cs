/*
 * Converts a Tobii XR advanced eye-tracking sample into a sequentially laid-out, serializable
 * struct. From copies both timestamps and passes each eye through ToAdvancedPerEyeData. Each
 * valid-flag and value pair becomes an optional that is empty when its flag is false.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Assertions;

using Tobii.XR;
using Tobii.XR.Common;

namespace Ocumen.Piglet
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct AdvancedEyeTrackingData
    {
        public SystemTimestamp system_timestamp;
        public long device_timestamp;
        public AdvancedPerEyeData left;
        public AdvancedPerEyeData right;
        public Optionf32 convergence_distance;

        /// <summary>
        /// Pupil diameter and position guide become null, and so empty optionals, when their Valid
        /// flags are false. The raw source values are read only when the matching flag is true.
        /// </summary>
        private static AdvancedPerEyeData ToAdvancedPerEyeData(TobiiXR_AdvancedPerEyeData data)
        {
            float? pd_mm = data.PupilDiameterValid ? data.PupilDiameter : null;
            Vector2f32? position_guide = data.PositionGuideValid ? Vector2f32.From(data.PositionGuide) : null;
            return new AdvancedPerEyeData
            {
                gaze_ray = GazeRayf32.From(data.GazeRay),
                is_blinking = new Bool(data.IsBlinking),
                pupil_diameter = Optionf32.FromNullable(pd_mm),
                position_guide = OptionVector2f32.FromNullable(position_guide),
            };
        }

        public static AdvancedEyeTrackingData From(TobiiXR_AdvancedEyeTrackingData data)
        {
            // Convergence follows the same pattern: an invalid distance gives an empty optional,
            // not the raw number.
            float? convergence = data.ConvergenceDistanceIsValid ? data.ConvergenceDistance : null;
            return new AdvancedEyeTrackingData
            {
                system_timestamp = SystemTimestamp.From(data.SystemTimestamp),
                device_timestamp = data.DeviceTimestamp,
                left = ToAdvancedPerEyeData(data.Left),
                right = ToAdvancedPerEyeData(data.Right),
                convergence_distance = Optionf32.FromNullable(convergence),
            };
        }
    }
}
