static partial class Scenes
{
    static void CalibrationMetrics(string[] args) => throw new System.NotImplementedException();
}
