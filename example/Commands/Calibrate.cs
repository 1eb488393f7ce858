static class CalibrateCommand
{
    public static int Run(string[] args) => throw new System.NotImplementedException();
}
