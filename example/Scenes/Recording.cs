static partial class Scenes
{
    static void Recording(string[] args) => throw new System.NotImplementedException();
}
