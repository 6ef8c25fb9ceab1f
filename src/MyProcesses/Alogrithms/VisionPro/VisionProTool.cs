namespace MyProcesses.Alogrithms.VisionPro
{
    // TODO(issue 4): a VisionPro tool block beside its JSON.
    public class VisionProTool : IProcess
    {
        public override bool Run() => throw new NotImplementedException();
        public void Show() => throw new NotImplementedException();
        public void Close() => throw new NotImplementedException();
    }
}
