/*
 * Moves a target sideways along a sinusoid at a fixed depth in front of the head and keeps it
 * facing along the head's direction. Each tick it writes a ground-truth sample with the value 2.0
 * until duration seconds have passed since the start.
 */
using Tobii.XR;
using UnityEngine;

public class SmoothPursuitScenario : ScenarioWithInstructionsBase {
    [SerializeField] private float amplitude = 10.0f;
    [SerializeField] private float speed = 1.0f;
    [SerializeField] private float distance = 10.0f;
    [SerializeField] private float duration = 10.0f;

    [SerializeField] private Transform target;

    private Transform _head;
    private float _startTime;
    private float _elapsedTime;

    private ulong _targetColliderId;

    protected override void Awake() {
        base.Awake();

        // The head transform is cached once. Later ticks read its current pose through this
        // reference.
        _head = CameraHelper.GetCameraTransform();

        _targetColliderId = (ulong) target.GetComponent<Collider>().GetInstanceID();

        // Hide the object initially.
        target.gameObject.SetActive(false);
    }

    protected override void OnScenarioStarting() {
        _startTime = Time.time;
    }

    protected override bool Tick() {
        // The target is shown only on the first Tick, after the instructions have closed.
        if (!target.gameObject.activeInHierarchy) target.gameObject.SetActive(true);

        // Phase comes from summed frame deltas, while the end test uses Time.time against
        // _startTime.
        _elapsedTime += Time.deltaTime;
        // The sideways angle is sin(elapsed·speed)·amplitude degrees, and its tangent times the
        // depth gives the offset. At the peak, with amplitude 10 and distance 10, dx = tan(10°)·10
        // ≈ 1.76.
        var dx = Mathf.Tan(Mathf.Sin(_elapsedTime * speed) * amplitude * Mathf.Deg2Rad) * distance;
        // This converts a head-local point to world space, so the target moves with the head.
        target.position = _head.localToWorldMatrix.MultiplyPoint3x4(new Vector3(dx, 0.0f, distance));
        target.rotation = _head.rotation;

        AddGroundTruth(_targetColliderId, 2.0f);

        // Keep ticking until the duration is surpassed.
        return Time.time - _startTime < duration;
    }
}
