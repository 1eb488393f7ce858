static partial class Scenes
{
    static void NystagmusScenario() => throw new System.NotImplementedException();
}
