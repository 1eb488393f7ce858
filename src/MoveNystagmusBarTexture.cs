/*
 * Scrolls a UI Image's texture sideways at a speed set by how far this object sits from its
 * parent's centreline. Start turns two onset angles into lateral distances at the object's depth
 * and gives the image its own material. Past the start distance, speed ramps smoothly up to max,
 * and past the end distance it stays at max. Inside the start distance, the offset holds still.
 */
using UnityEngine;
using UnityEngine.UI;

public class MoveNystagmusBarTexture : MonoBehaviour
{
    [SerializeField] private Image _barImage;
    [SerializeField] private Shader _barShader;
    [SerializeField] private Texture _barTexture;
    [SerializeField] private float _angleOfOnsetStart;
    [SerializeField] private float _angleOfOnsetEnd;
    [SerializeField] private float _maxMovementSpeed;
    private float _angleOfOnsetStartDistance;
    private float _angleOfOnsetEndDistance; 
    private float _onsetRange; 
    private float _textureOffset;
    private Material _nystagmusBarMaterial;
    void Start()
    {
        // Depth is read only once here. For example, z=2 with angles of 5° and 20° gives 0.175 and
        // 0.728, a range of 0.553. Equal angles give a zero range.
        _angleOfOnsetStartDistance = transform.localPosition.z * Mathf.Tan(_angleOfOnsetStart * Mathf.Deg2Rad);
        _angleOfOnsetEndDistance = transform.localPosition.z * Mathf.Tan(_angleOfOnsetEnd * Mathf.Deg2Rad);
        _onsetRange = _angleOfOnsetEndDistance - _angleOfOnsetStartDistance; 
        // Each instance gets its own material, so scrolling one bar leaves others that share the
        // shader unaffected.
        _nystagmusBarMaterial = new Material(_barShader);
        _nystagmusBarMaterial.SetTexture("_MainTex", _barTexture);
        _barImage.material = _nystagmusBarMaterial;

    }

    // Update is called once per frame
    void Update()
    {
        var barX = Mathf.Abs(transform.localPosition.x);
        if (barX >= _angleOfOnsetStartDistance && barX <= _angleOfOnsetEndDistance)
        {
            // For example, |x|=0.45 gives (0.45-0.175)/0.553 ≈ 0.5, and SmoothStep at 0.5 yields
            // half of the max speed.
            var normalizedValue = (barX - _angleOfOnsetStartDistance) / _onsetRange;
            var movementSpeed = Mathf.SmoothStep(0f, _maxMovementSpeed, normalizedValue);
            // A negative x flips the sign, so bars on opposite sides scroll in opposite
            // directions.
            if (transform.localPosition.x < 0f)
                movementSpeed *= -1f;
            _textureOffset += Time.deltaTime * movementSpeed;
            _nystagmusBarMaterial.SetTextureOffset("_MainTex", new Vector2(_textureOffset, 0f));
        }
        else if (barX > _angleOfOnsetEndDistance)
        {
            var movementSpeed = _maxMovementSpeed;
            if (transform.localPosition.x < 0f)
                movementSpeed *= -1f;
            _textureOffset += Time.deltaTime * movementSpeed;
            _nystagmusBarMaterial.SetTextureOffset("_MainTex", new Vector2(_textureOffset, 0f));
        } 
    }

    // The material was made at runtime, so it goes with the object.
    void OnDestroy()
    {
        Destroy(_nystagmusBarMaterial);
    }
}
