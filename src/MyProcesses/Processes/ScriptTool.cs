namespace MyProcesses.Processes
{
    // TODO(issue 4): a C# script compiled at run time, reading Inputs and writing Outputs.
    public class ScriptTool : IProcess
    {
        public override bool Run() => throw new NotImplementedException();
    }
}
