namespace MyFlowNode
{
    // TODO(issue 5): the node chart.
    public class FlowPanel : Control
    {
        public IFlowContext Context { get; }
        public event Action<string, string> AddNodeAction;
        public event Action<string, string, string> CopyNodeAction;
        public event Action<string, string> RenameNodeAction;
        public event Action<string> DeleteNodeAction;
        public event Action<string> EditNodeAction;
        public event Action<string> InAndOutNodeAction;
        public event Action<string> AddBranchAction;
        public event Action<string> DeleteBranchAction;

        public FlowPanel(IFlowContext context)
        {
            Context = context;
        }

        public Dictionary<string, FlowNode> GetAllNodes() => throw new NotImplementedException();
        public bool Save(string path) => throw new NotImplementedException();
        public void Load(string path) => throw new NotImplementedException();
        public bool Run(out string msg) => throw new NotImplementedException();
    }
}
