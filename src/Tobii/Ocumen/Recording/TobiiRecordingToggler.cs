/*
 * Either of two configurable keys, by default Space and the first joystick's button 0, starts
 * recording through the assigned manager when none is running and stops it otherwise.
 */
using Tobii.Ocumen.Recording;
using UnityEngine;

namespace Tobii.Ocumen.Recording
{
    public class TobiiRecordingToggler : MonoBehaviour
    {
        [SerializeField] private TobiiRecordingManager recordingManager;
        [SerializeField] private KeyCode toggleRecordingButton1 = KeyCode.Space;
        [SerializeField] private KeyCode toggleRecordingButton2 = KeyCode.Joystick1Button0;

        void Update()
        {
            if (Input.GetKeyDown(toggleRecordingButton1) || Input.GetKeyDown(toggleRecordingButton2))
            {
                if (recordingManager.IsRecording)
                {
                    recordingManager.StopRecording();
                }
                else
                {
                    recordingManager.StartRecording();
                }
            }
        }
    }
}
