static class ReadCommand
{
    public static int Run(string[] args) => throw new System.NotImplementedException();
}
