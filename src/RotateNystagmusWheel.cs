/*
 * Spins this object about its local up axis. When the scenario's stimulus moves, speed follows the
 * same onset-angle band mapping of lateral offset. The sign is negative while x increased since
 * last frame and positive otherwise. When the stimulus is static, the object spins at max speed in
 * the positive direction.
 */
using UnityEngine;

public class RotateNystagmusWheel : MonoBehaviour
{
    [SerializeField] private float _angleOfOnsetStart;
    [SerializeField] private float _angleOfOnsetEnd;
    [SerializeField] private float _maxRotationSpeed;
    [SerializeField] private NystagmusScenario _nystagmusScenario;
    private float _angleOfOnsetStartDistance;
    private float _angleOfOnsetEndDistance;
    private float _onsetRange;
    /// <summary>
    /// Starts at 0, so the first frame compares against the centre.
    /// </summary>
    private float _previousXPos;
    void Start()
    {
        // Depth is read once, so the band distances stay fixed from Start onward.
        _angleOfOnsetStartDistance = transform.localPosition.z * Mathf.Tan(_angleOfOnsetStart * Mathf.Deg2Rad);
        _angleOfOnsetEndDistance = transform.localPosition.z * Mathf.Tan(_angleOfOnsetEnd * Mathf.Deg2Rad);
        _onsetRange = _angleOfOnsetEndDistance - _angleOfOnsetStartDistance;
    }

    // Update is called once per frame
    void Update()
    {
        // The scenario flag is read every frame, so switching it at runtime changes the mode at
        // once.
        if (!_nystagmusScenario.StaticStimulus)
        {        
            var right = false;
            var currentXPos = transform.localPosition.x;
            // An unchanged x counts as not moving right, which keeps the positive direction.
            if (currentXPos > _previousXPos)
            {
                right = true;
            }
            _previousXPos = currentXPos;
            var absXPos = Mathf.Abs(currentXPos);
            if (absXPos >= _angleOfOnsetStartDistance && absXPos <= _angleOfOnsetEndDistance)
            {
                var normalizedValue = (absXPos - _angleOfOnsetStartDistance) / _onsetRange;
                var rotationSpeed = Mathf.SmoothStep(0f, _maxRotationSpeed, normalizedValue);
                if (right)
                    rotationSpeed *= -1f;
                // Speed is in degrees per second. Rotate defaults to local space, so the axis is
                // the object's own up.
                transform.Rotate(rotationSpeed * Vector3.up * Time.deltaTime);
            }
            else if (absXPos > _angleOfOnsetEndDistance)
            {
                var rotationSpeed = _maxRotationSpeed;
                if (right)
                    rotationSpeed *= -1f;
                transform.Rotate(rotationSpeed * Vector3.up * Time.deltaTime);
            }
        }
        else
        {
            transform.Rotate(_maxRotationSpeed * Vector3.up * Time.deltaTime);
        }
    }
}
