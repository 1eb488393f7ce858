/*
 * Slides the _images transform sideways, using the same onset-angle mapping as the bar-texture
 * scroller. Lateral offset from the centreline is converted into speed: zero inside the start
 * distance, a SmoothStep ramp up to max across the band, and max beyond it, with the sign set by
 * side.
 */
using UnityEngine;

public class MoveNystagmusImages : MonoBehaviour
{
    /// <summary>
    /// Its local position is rewritten as (x, 0, 0) on every moving frame, so any starting Y or Z
    /// is lost.
    /// </summary>
    [SerializeField] private Transform _images;
    [SerializeField] private float _angleOfOnsetStart;
    [SerializeField] private float _angleOfOnsetEnd;
    [SerializeField] private float _maxMovementSpeed;
    private float _angleOfOnsetStartDistance;
    private float _angleOfOnsetEndDistance;
    private float _onsetRange;
    private float _imagesXPos;
    void Start()
    {
        // tan(angle) × depth gives the lateral distance at which that angle is reached. Depth is
        // read only at Start.
        _angleOfOnsetStartDistance = transform.localPosition.z * Mathf.Tan(_angleOfOnsetStart * Mathf.Deg2Rad);
        _angleOfOnsetEndDistance = transform.localPosition.z * Mathf.Tan(_angleOfOnsetEnd * Mathf.Deg2Rad);
        _onsetRange = _angleOfOnsetEndDistance - _angleOfOnsetStartDistance;
    }

    // Update is called once per frame
    void Update()
    {
        var barX = Mathf.Abs(transform.localPosition.x);
        if (barX >= _angleOfOnsetStartDistance && barX <= _angleOfOnsetEndDistance)
        {
            var normalizedValue = (barX - _angleOfOnsetStartDistance) / _onsetRange;
            var movementSpeed = Mathf.SmoothStep(0f, _maxMovementSpeed, normalizedValue);
            if (transform.localPosition.x < 0f)
                movementSpeed *= -1f;
            // The position accumulates and is never reset, so the images keep drifting while this
            // object stays off-centre.
            _imagesXPos += Time.deltaTime * movementSpeed;
            _images.transform.localPosition = new Vector3(_imagesXPos, 0f, 0f);
        }
        else if (barX > _angleOfOnsetEndDistance)
        {
            var movementSpeed = _maxMovementSpeed;
            if (transform.localPosition.x < 0f)
                movementSpeed *= -1f;
            _imagesXPos += Time.deltaTime * movementSpeed;
            _images.transform.localPosition = new Vector3(_imagesXPos, 0f, 0f);
        }
    }
}
