using UnityEngine;
using UnityEngine.UI;

static partial class Scenes
{
    /// <summary>
    /// Nystagmus: the target that the script swings sideways in head space at 2 m. It carries the
    /// stimulus: a wheel of radial bars that turns against its motion, an image strip and a bar
    /// texture that scroll, each faster the farther out it is, between 5 and 20 degrees (the bar's
    /// texture is art and stays unset).
    /// </summary>
    static void NystagmusScenario()
    {
        var scenario = ScenarioScene<global::NystagmusScenario>("Nystagmus");
        var target = Child("Nystagmus Target", scenario.gameObject, new Vector3(0, 0, 2));
        target.AddComponent<MeshRenderer>().sharedMaterial = NamedMaterial("Target");
        target.AddComponent<SphereCollider>().radius = 0.1f;
        Set(scenario, "target", target.transform);

        var wheel = target.AddComponent<RotateNystagmusWheel>();
        Set(wheel, "_angleOfOnsetStart", 5f);
        Set(wheel, "_angleOfOnsetEnd", 20f);
        Set(wheel, "_maxRotationSpeed", 90f);
        Set(wheel, "_nystagmusScenario", scenario);
        var barPrefab = EngineLoop.NewPrefab("Optokinetic Bar");
        Primitive(PrimitiveType.Cube, "Bar", barPrefab, Vector3.zero, 1f).transform.localScale = new Vector3(0.02f, 1, 1);
        var bars = target.AddComponent<GenerateRadialBars>();
        Set(bars, "_optokineticBarPrefab", barPrefab);
        Set(bars, "_numberOfBars", 12);
        Set(bars, "_barSize", new Vector2(0.02f, 0.3f));
        Set(bars, "_radius", 0.25f);

        var images = target.AddComponent<MoveNystagmusImages>();
        Set(images, "_images", Child("Images", target).transform);
        Set(images, "_angleOfOnsetStart", 5f);
        Set(images, "_angleOfOnsetEnd", 20f);
        Set(images, "_maxMovementSpeed", 0.5f);

        var bar = Child("Bar", target, new Vector3(0, -0.4f, 0));
        bar.AddComponent<Canvas>();
        var texture = target.AddComponent<MoveNystagmusBarTexture>();
        Set(texture, "_barImage", bar.AddComponent<Image>());
        Set(texture, "_barShader", Shader.Find("UI/Default"));
        Set(texture, "_angleOfOnsetStart", 5f);
        Set(texture, "_angleOfOnsetEnd", 20f);
        Set(texture, "_maxMovementSpeed", 1f);
        Activate(scenario.gameObject);
    }
}
