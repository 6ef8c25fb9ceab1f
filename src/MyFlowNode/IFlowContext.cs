using System.Reflection;

namespace MyFlowNode
{
    /// <summary>
    /// The methods behind a flow's nodes. A concrete context marks each node kind's method with
    /// [NodeAttribute]; 开始/结束/分支/多分支 are the control kinds every context has.
    /// </summary>
    public abstract class IFlowContext
    {
        /// <summary>
        /// The palette: every node kind of this context.
        /// </summary>
        public List<NodeAttribute> Methods { get; private set; } = new List<NodeAttribute>();
        /// <summary>
        /// Node kind (Description) → its handler.
        /// </summary>
        public Dictionary<string, Action<FlowNode>> Delegates { get; private set; } = new Dictionary<string, Action<FlowNode>>();

        public abstract void 开始(FlowNode node);
        public abstract void 结束(FlowNode node);
        public abstract void 分支(FlowNode node);
        public abstract void 多分支(FlowNode node);

        private IEnumerable<Tuple<MethodInfo, NodeAttribute>> NodeMethods() =>
            GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Select(m => Tuple.Create(m, m.GetCustomAttribute<NodeAttribute>()))
                .Where(t => t.Item2 != null);

        public void InitializeMethods()
        {
            Methods = NodeMethods().Select(t => t.Item2).ToList();
        }

        public void InitializeDelegates()
        {
            Delegates = NodeMethods().ToDictionary(t => t.Item2.Description,
                t => (Action<FlowNode>)Delegate.CreateDelegate(typeof(Action<FlowNode>), this, t.Item1));
        }
    }
}
