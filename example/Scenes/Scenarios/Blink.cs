using UnityEngine;

static partial class Scenes
{
    /// <summary>
    /// Blink: a target that moves along the script's path and flashes in the blink windows.
    /// </summary>
    static void BlinkScenario()
    {
        var blink = ScenarioScene<global::BlinkScenario>("Blink");
        var plain = NamedMaterial("Default");
        var target = Primitive(PrimitiveType.Sphere, "Target", blink.gameObject, Vector3.zero, 0.5f);
        target.GetComponent<MeshRenderer>().sharedMaterial = plain;
        target.AddComponent<MoveAlongPath>();
        Set(blink, "defaultMaterial", plain);
        Set(blink, "targetMaterial", NamedMaterial("Target"));
        Set(blink, "blinkMaterial", NamedMaterial("Blink"));
        Activate(blink.gameObject);
    }
}
