/*
 * Builds a seeded field of random primitives in front of the scenario and then highlights some of
 * them one after another by swapping materials. Awake seeds Unity's shared random state once.
 * OnScenarioStarting destroys the previous objects, creates objectCount new ones and records the
 * start time. Tick runs on each pass of the base class's run loop, maps the elapsed time to a slot
 * and moves the highlight. The highlighted objects are the first targetCount generated objects, in
 * creation order.
 */
using System.Collections.Generic;
using UnityEngine;

public class RandomStaticObjectsScenario : ScenarioWithInstructionsBase {
    /// <summary>
    /// This seed is applied to the shared UnityEngine.Random state in Awake only, so anything else
    /// that draws from that state before OnScenarioStarting changes the layout.
    /// </summary>
    [SerializeField] private int seed = 69;
    [SerializeField] private int objectCount = 20;
    [SerializeField] private float minDistance = 0.5f;
    [SerializeField] private float maxDistance = 20.0f;
    /// <summary>
    /// The horizontal angle is drawn from -xAngleDeg to +xAngleDeg. The vertical angle runs only
    /// from 0 up to yAngleDeg.
    /// </summary>
    [SerializeField] private float xAngleDeg = 40.0f;
    [SerializeField] private float yAngleDeg = 40.0f;
    /// <summary>
    /// This is the apparent size in degrees as seen from the line of sight, not a size in metres.
    /// </summary>
    [SerializeField] private float minSizeDeg = 1.0f;
    [SerializeField] private float maxSizeDeg = 5.0f;

    [SerializeField] private Material defaultMaterial;
    [SerializeField] private Material targetMaterial;

    [SerializeField] private float timePerTarget = 3.0f;
    [SerializeField] private int targetCount = 5;

    private readonly List<GameObject> _generatedObjects = new List<GameObject>();

    private float _startTime;
    /// <summary>
    /// This holds the object currently wearing targetMaterial, so Tick swaps materials only when
    /// the slot changes.
    /// </summary>
    private GameObject _prevTarget;

    protected override void Awake() {
        base.Awake();

        UnityEngine.Random.InitState(seed);
    }

    protected override void OnScenarioStarting() {
        // Objects from an earlier start are destroyed first, so repeated starts do not pile up
        // primitives.
        foreach (var go in _generatedObjects)
            Destroy(go);
        _generatedObjects.Clear();

        for (var i = 0; i < objectCount; i++) {
            // Create an object.
            var primitiveType = UnityEngine.Random.Range(0, 4);
            var distance = UnityEngine.Random.Range(minDistance, maxDistance);
            var xAngle = Mathf.Deg2Rad * UnityEngine.Random.Range(-xAngleDeg, xAngleDeg);
            var yAngle = Mathf.Deg2Rad * UnityEngine.Random.Range(0.0f, yAngleDeg);
            // The tangent of the angle times the depth gives the sideways offset that puts the
            // object on that viewing angle. For example, 20° at depth 10 gives x ≈ 3.64. The 1.5
            // added to y raises the ray origin.
            var x = Mathf.Tan(xAngle) * distance;
            var y = Mathf.Tan(yAngle) * distance + 1.5f;
            var pos = new Vector3(x, y, distance);
            var rot = UnityEngine.Random.rotation;
            // The full width that spans the drawn angle at this depth is 2·tan(angle/2)·distance.
            // For example, 2° at depth 10 gives about 0.349.
            var size = Mathf.Tan(Mathf.Deg2Rad * UnityEngine.Random.Range(minSizeDeg, maxSizeDeg) * 0.5f) * distance *
                       2.0f;

            var go = GameObject.CreatePrimitive((PrimitiveType) primitiveType);
            go.transform.parent = transform;
            // The position and rotation are set in world space, so the parent's transform does not
            // offset them.
            go.transform.SetPositionAndRotation(pos, rot);
            go.transform.localScale = new Vector3(size, size, size);
            go.AddComponent<RecordFocusableEntity>();

            go.GetComponent<MeshRenderer>().material = defaultMaterial;

            _generatedObjects.Add(go);
        }

        // Time slots are counted from here, after generation has finished.
        _startTime = Time.time;
    }

    /// <summary>
    /// The run lasts timePerTarget·targetCount seconds. With 3 s and 5 targets it lasts 15 s, and t
    /// = 7.2 gives index 2, the third generated object.
    /// </summary>
    protected override bool Tick() {
        // Determine the elapsed time in the current scenario.
        var t = Time.time - _startTime;

        // Stop the scenario if it's done.
        if (t >= timePerTarget * targetCount) return false;

        // Determine the current target index.
        var index = (int) (t / timePerTarget);

        // Get the object to highlight.
        var go = _generatedObjects[index];

        // Update the highlight if necessary.
        if (go != _prevTarget) {
            // De-highlight the previous one, if there is any.
            if (_prevTarget != null) _prevTarget.GetComponent<MeshRenderer>().material = defaultMaterial;

            // Highlight the new one.
            go.GetComponent<MeshRenderer>().material = targetMaterial;
            _prevTarget = go;
        }

        // Returning true keeps the base run loop ticking. The false returned above ends the run.
        return true;
    }
}
