using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Highlights each child box once, in shuffled order, across equal slices of duration.
/// </summary>
public class VeryShortScenario : ScenarioWithInstructionsBase {
    [SerializeField] private float duration = 14.0f;
    
    [SerializeField] private Material defaultMaterial;
    [SerializeField] private Material targetMaterial;

    private int[] _boxIndices;
    private float _startTime;

    protected override void Awake() {
        base.Awake();
        
        // Assign each of the boxes to a time slice in randomized order, such that eventually all boxes have been
        // highlighted.
        var list = new List<int>();
        for (var i = 0; i < transform.childCount; i++) list.Add(i);
        // The fixed seed 5 gives the same box order on every launch.
        _boxIndices = Randomize.Array(list.ToArray(), new System.Random(5));
    }

    protected override void OnScenarioStarting() {
        _startTime = Time.time;
    }

    protected override bool Tick() {
        // Determine the elapsed time in the current scenario.
        var t = Time.time - _startTime;

        // Stop the scenario if it's done.
        if (t >= duration) return false;

        // Determine the current box index.
        var index = (int) (t * _boxIndices.Length / duration);

        // Highlight the current box. De-highlight the rest.
        foreach (var b in _boxIndices) {
            // b is a shuffled index that is used as both a position and a child index. This works
            // because the array is a permutation of 0..N-1.
            transform.GetChild(_boxIndices[b]).gameObject.GetComponent<MeshRenderer>().material = b == index ? targetMaterial : defaultMaterial;
        }

        return true;
    }
}
