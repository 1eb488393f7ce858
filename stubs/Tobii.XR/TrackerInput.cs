// Stand-in for the eye tracker's sensor input (stand-in-only host API): what the user's eyes do, set by the example and tests.
namespace Tobii.XR
{
    public static class TrackerInput
    {
        /// <summary>Gaze direction in head (camera) space; null = no valid gaze.</summary>
        public static UnityEngine.Vector3? GazeDirection;
        /// <summary>Both eyes closed (blinking).</summary>
        public static bool EyesClosed;
        /// <summary>False: no tracker, so the provider's device handle is zero.</summary>
        public static bool Connected = true;
        /// <summary>Pupil diameter in millimetres reported while an eye is tracked.</summary>
        public static float PupilDiameter = 3.5f;

        /// <summary>Default input, and a freshly started tracker: samples, head-pose history and the
        /// open calibration session are dropped; the stored calibration is read again from its file.</summary>
        public static void Reset()
        {
            GazeDirection = null;
            EyesClosed = false;
            Connected = true;
            PupilDiameter = 3.5f;
            EyeTracker.Restart();
            Tobii.StreamEngine.Device.Close();
        }
    }
}
