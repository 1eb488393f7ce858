static partial class Scenes
{
    static void CollectGaze(string[] args) => throw new System.NotImplementedException();
}
