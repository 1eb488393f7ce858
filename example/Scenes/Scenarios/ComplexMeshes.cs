static partial class Scenes
{
    static void ComplexMeshesScenario() => throw new System.NotImplementedException();
}
