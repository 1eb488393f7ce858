using UnityEngine;

static partial class Scenes
{
    /// <summary>
    /// Complex meshes: the glowing orb, whose animator the script triggers into TargetPath (the clip
    /// is art, so the state only lasts its length), with its collider on a child; and a distractor
    /// that wanders about where it starts.
    /// </summary>
    static void ComplexMeshesScenario()
    {
        var scenario = ScenarioScene<global::ComplexMeshesScenario>("ComplexMeshes");
        var orb = Child("Glowing Orb", scenario.gameObject, new Vector3(0, 0, 3));
        var animator = orb.AddComponent<Animator>();
        animator.AddState("Idle", 0f);
        animator.AddState("TargetPath", 8f, "Move");
        Primitive(PrimitiveType.Sphere, "Orb", orb, Vector3.zero, 0.2f);
        var distractor = GameObject.CreatePrimitive(PrimitiveType.Cube);
        distractor.name = "Distractor";
        distractor.transform.localPosition = new Vector3(1.5f, 0, 4);
        distractor.transform.localScale = Vector3.one * 0.3f;
        distractor.AddComponent<MoveObject>();
        distractor.AddComponent<MoveRandomly>();
        Activate(scenario.gameObject);
    }
}
