using UnityEngine;

static partial class Scenes
{
    /// <summary>
    /// Saccade: two targets ten degrees left and right of the view, shown in turn.
    /// </summary>
    static void SaccadeScenario()
    {
        var saccade = ScenarioScene<global::SaccadeScenario>("Saccade");
        Set(saccade, "target1", Primitive(PrimitiveType.Sphere, "Target 1", saccade.gameObject, new Vector3(-0.88f, 0, 5), 0.2f));
        Set(saccade, "target2", Primitive(PrimitiveType.Sphere, "Target 2", saccade.gameObject, new Vector3(0.88f, 0, 5), 0.2f));
        Activate(saccade.gameObject);
    }
}
