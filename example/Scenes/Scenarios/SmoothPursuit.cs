using UnityEngine;

static partial class Scenes
{
    /// <summary>
    /// Smooth pursuit: one target that the script swings sideways in front of the head.
    /// </summary>
    static void SmoothPursuitScenario()
    {
        var pursuit = ScenarioScene<global::SmoothPursuitScenario>("SmoothPursuit");
        Set(pursuit, "target", Primitive(PrimitiveType.Sphere, "Target", pursuit.gameObject, new Vector3(0, 0, 10), 0.3f).transform);
        Activate(pursuit.gameObject);
    }
}
