static partial class Scenes
{
    static void RandomStaticObjectsScenario() => throw new System.NotImplementedException();
}
