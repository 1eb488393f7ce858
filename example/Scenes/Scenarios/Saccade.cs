static partial class Scenes
{
    static void SaccadeScenario() => throw new System.NotImplementedException();
}
