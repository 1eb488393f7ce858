using UnityEngine;

static partial class Scenes
{
    /// <summary>
    /// Very short: seven boxes in a row, the scenario object's only children, highlighted in turn.
    /// </summary>
    static void VeryShortScenario()
    {
        var veryShort = ScenarioScene<global::VeryShortScenario>("VeryShort");
        var plain = NamedMaterial("Default");
        for (var i = 0; i < 7; i++)
            Primitive(PrimitiveType.Cube, $"Box {i}", veryShort.gameObject, new Vector3(i - 3, 0, 5), 0.3f)
                .GetComponent<MeshRenderer>().sharedMaterial = plain;
        Set(veryShort, "defaultMaterial", plain);
        Set(veryShort, "targetMaterial", NamedMaterial("Target"));
        Activate(veryShort.gameObject);
    }
}
