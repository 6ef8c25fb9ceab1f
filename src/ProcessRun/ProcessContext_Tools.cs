/*
 * One more tool node, which forwards to RunNode like the others.
 */
using MyFlowNode;

namespace MyVision.ProcessRun
{
    public partial class ProcessContext
    {
        [NodeAttribute("测试工具", "算法", "Basic", "测试工具")]
        public void 测试工具(FlowNode node)
        {
            RunNode(node);
        }

    }
}
