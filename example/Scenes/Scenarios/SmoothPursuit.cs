static partial class Scenes
{
    static void SmoothPursuitScenario() => throw new System.NotImplementedException();
}
