static partial class Scenes
{
    static void VeryShortScenario() => throw new System.NotImplementedException();
}
