/*
 * Shows two targets in turn, switching every interval seconds for duration seconds, while copying
 * the head pose onto this object each tick. On every tick it also writes a ground-truth sample
 * with the value 1.0, keyed by the collider of whichever target is showing.
 */
using UnityEngine;

public class SaccadeScenario : ScenarioWithInstructionsBase {
    [SerializeField] private GameObject target1;
    [SerializeField] private GameObject target2;
    [SerializeField] private float duration = 10.0f;
    [SerializeField] private float interval = 2.0f;

    private float _startTime;

    private ulong _target1ColliderId;
    private ulong _target2ColliderId;

    protected override void Awake() {
        base.Awake();

        // Both targets stay hidden until the first Tick shows one of them.
        target1.gameObject.SetActive(false);
        target2.gameObject.SetActive(false);

        // Ground truth names the collider of the target shown.
        _target1ColliderId = (ulong) target1.GetComponent<Collider>().GetInstanceID();
        _target2ColliderId = (ulong) target2.GetComponent<Collider>().GetInstanceID();
    }

    protected override void OnScenarioStarting() {
        _startTime = Time.time;
    }

    protected override bool Tick() {
        // The head pose is copied before the duration check, so even the final tick still follows
        // the head.
        var head = Tobii.XR.CameraHelper.GetCameraTransform();
        transform.position = head.position;
        transform.rotation = head.rotation;

        var t = Time.time - _startTime;
        if (t >= duration) return false;

        // Even slots show target1 and odd slots show target2. With an interval of 2 s, t = 0–2
        // shows target1, t = 2–4 shows target2, and so on, giving 5 slots in 10 s.
        var i = (int) (t / interval);
        var showTarget1 = i % 2 == 0;

        target1.SetActive(showTarget1);
        target2.SetActive(!showTarget1);

        AddGroundTruth(showTarget1 ? _target1ColliderId : _target2ColliderId, 1.0f);

        return true;
    }
}
