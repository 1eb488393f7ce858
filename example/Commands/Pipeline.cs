static class PipelineCommand
{
    public static int Run(string[] args) => throw new System.NotImplementedException();
}
