/*
 * Each frame in which ControllerManager reports a trigger press flips the visibility of this
 * object's Canvas.
 */
using Tobii.XR;
using UnityEngine;

namespace Tobii.Ocumen.Configuration.Samples.CalibrationMetrics
{
    public class ToggleWithConfiguredButton : MonoBehaviour
    {
        private Canvas _canvas;

        private void Awake()
        {
            _canvas = GetComponent<Canvas>();
        }

        private void Update()
        {
            if (ControllerManager.Instance.AnyTriggerPressed())
            {
                _canvas.enabled = !_canvas.enabled;
            }
        }
    }
}
