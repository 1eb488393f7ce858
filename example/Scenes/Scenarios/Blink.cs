static partial class Scenes
{
    static void BlinkScenario() => throw new System.NotImplementedException();
}
