/*
 * At start, spawns _numberOfBars copies of the prefab under this object, fanned evenly around the
 * local Y axis. In each copy, the first child is pushed out along local X to _radius and resized,
 * so each copy's rotation sweeps the bars round a ring.
 */
using UnityEngine;

public class GenerateRadialBars : MonoBehaviour
{

        [SerializeField] private GameObject _optokineticBarPrefab;
        [SerializeField] private int _numberOfBars;
        [SerializeField] private Vector2 _barSize;
        [SerializeField] private float _radius;
        void Start()
        {
                // For example, 12 bars give a 30° step, placed at 0°, 30°, and so on up to 330°.
                // With zero bars, the loop never runs.
                float angleStep = 360f / _numberOfBars;
                // The child's X scale, which points along the radius, is kept from the prefab.
                // _barSize.y sets the height and _barSize.x sets the Z extent.
                var prefabScaleX = _optokineticBarPrefab.transform.GetChild(0).localScale.x;
                for (int i = 0; i < _numberOfBars; i++)
                {
                        var bar = Instantiate(_optokineticBarPrefab, Vector3.zero, Quaternion.identity, transform);
                        bar.transform.localRotation = Quaternion.Euler(0f, i * angleStep, 0f);
                        bar.transform.localPosition = Vector3.zero;
                        bar.transform.GetChild(0).localPosition = new Vector3(_radius, 0f, 0f);
                        bar.transform.GetChild(0). localScale = new Vector3(prefabScaleX, _barSize.y, _barSize.x);
                }
        }
}
