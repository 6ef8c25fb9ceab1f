using Newtonsoft.Json;
using System.Text;

namespace MyFlowNode
{
    /// <summary>
    /// The node chart of a flow and its runner. Nodes are kept by Text; each node's Links name the
    /// node that follows for each branch index. The actions tell the owner what the user changed.
    /// </summary>
    public class FlowPanel : Control
    {
        private readonly Dictionary<string, FlowNode> nodes = new Dictionary<string, FlowNode>();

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
            DoubleBuffered = true;
            BackColor = Color.White;
        }

        public Dictionary<string, FlowNode> GetAllNodes() => nodes;

        /// <summary>
        /// A new node of the kind, named "&lt;kind&gt;&lt;n&gt;" with the first n not in use.
        /// 分支 nodes start with two branches.
        /// </summary>
        public FlowNode AddNode(string description, Point location)
        {
            int n = 1;
            while (nodes.ContainsKey(description + n)) n++;
            var node = new FlowNode
            {
                Text = description + n,
                Description = description,
                Location = location,
                BranchCount = description == "分支" ? 2 : 1
            };
            nodes.Add(node.Text, node);
            AddNodeAction?.Invoke(node.Text, node.Description);
            Invalidate();
            return node;
        }

        /// <summary>
        /// The run follows from the node's branch to the target node.
        /// </summary>
        public void Connect(string from, string branchIndex, string to)
        {
            nodes[from].Links[branchIndex] = to;
            Invalidate();
        }

        public bool Save(string path)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(nodes.Values.ToList(), Formatting.Indented), Encoding.UTF8);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Throws when the file cannot be read as a chart; the nodes are then left as they were.
        /// </summary>
        public void Load(string path)
        {
            var list = JsonConvert.DeserializeObject<List<FlowNode>>(File.ReadAllText(path, Encoding.UTF8))
                       ?? throw new InvalidDataException("流程文件为空");
            var loaded = list.ToDictionary(n => n.Text);
            nodes.Clear();
            foreach (var node in loaded) nodes.Add(node.Key, node.Value);
            Invalidate();
        }

        /// <summary>
        /// Runs 开始's handler, then each next node's by its kind, following the link of the branch
        /// each handler chose, until 结束 has run. False with the reason when there is no 开始, a
        /// handler throws, or a node has no link for its branch.
        /// </summary>
        public bool Run(out string msg)
        {
            msg = string.Empty;
            foreach (var n in nodes.Values) n.HasRun = false;
            var node = nodes.Values.FirstOrDefault(n => n.Description == "开始");
            if (node == null)
            {
                msg = "流程没有开始节点";
                return false;
            }
            try
            {
                while (true)
                {
                    if (!Context.Delegates.TryGetValue(node.Description, out var handler))
                    {
                        msg = $"[{node.Text}]节点类型[{node.Description}]不存在";
                        return false;
                    }
                    try
                    {
                        handler(node);
                    }
                    catch (Exception ex)
                    {
                        node.Result = false;
                        msg = $"[{node.Text}]运行发生意外,{ex.Message}";
                        return false;
                    }
                    finally
                    {
                        node.HasRun = true;
                    }
                    if (node.Description == "结束") return true;
                    if (!node.Links.TryGetValue(node.BranchIndex, out var next) || !nodes.TryGetValue(next, out var nextNode))
                    {
                        msg = $"[{node.Text}]分支{node.BranchIndex}没有连接";
                        return false;
                    }
                    node = nextNode;
                }
            }
            finally
            {
                if (IsHandleCreated) BeginInvoke(new Action(Invalidate));
            }
        }
    }
}
