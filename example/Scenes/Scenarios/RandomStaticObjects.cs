static partial class Scenes
{
    /// <summary>
    /// Random static objects: the script scatters seeded primitives under its object and highlights
    /// them in turn with the scene's two materials.
    /// </summary>
    static void RandomStaticObjectsScenario()
    {
        var scenario = ScenarioScene<global::RandomStaticObjectsScenario>("RandomStaticObjects");
        Set(scenario, "defaultMaterial", NamedMaterial("Default"));
        Set(scenario, "targetMaterial", NamedMaterial("Target"));
        Activate(scenario.gameObject);
    }
}
