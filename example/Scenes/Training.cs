static partial class Scenes
{
    static void Training(string[] args) => throw new System.NotImplementedException();
}
