static partial class Scenes
{
    static void CalibrationInfo(string[] args) => throw new System.NotImplementedException();
}
