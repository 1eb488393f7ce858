static partial class Scenes
{
    static void Scenario(string[] args) => throw new System.NotImplementedException();
}
