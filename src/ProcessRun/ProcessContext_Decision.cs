/*
 * The multi-branch node runs a ScriptTool and sends the flow to the first of its BranchN outputs
 * that is true; it needs one output, where the two-way branch node needs two.
 */
using HalconDotNet;
using MyFlowNode;
using MyProcesses;
using MyProcesses.Processes;
using System;

namespace MyVision.ProcessRun
{
    public partial class ProcessContext
    {
        //多分支
        [NodeAttribute("多分支", "控制", "Logic", "多分支")]
        public override void 多分支(FlowNode node)
        {
            // Break is checked here before the tool is looked up, so a skipped node routes to
            // branch 0 without updating the tool's inputs or touching its Result and Msg.
            if (node.Break)
            { node.BranchIndex = "0"; node.Result = true; return; }//跳过运行
            else  //正常运行
            {
                string key = node.Text;//获取工序名称
                node.BranchIndex = "-1";//设定分支为-1，以防进程异常
                node.Result = true;
                try
                {
                    // Only a ScriptTool entry is accepted; any other entry, or a missing one,
                    // fails the node and the run without adding a message.
                    if (dicContext.ContainsKey(key) && dicContext[key] is ScriptTool tool)//切换工具
                    {
                        UpdataInputs(tool);
                        if (node.Break == true)
                        {
                            node.BranchIndex = "0";
                            node.Result = true;
                            tool.Result = true;
                            tool.Msg = string.Empty;
                            return;
                        }
                        if (tool.Params.Outputs.Count < 1)
                        {
                            node.Result = false;
                            Result = false;
                            Msg = $"[{key}]多分支数量小于1";
                            return;
                        }
                        bool result = tool.Run();
                        // The failure replaces Msg but does not stop the branch scan below.
                        if (!result)
                        {
                            node.Result = false;
                            Result = false;
                            Msg = $"[{key}]{tool.Msg}";//记录原因
                        }

                        // Example: outputs Branch0 false, Branch1 false and Branch2 true give
                        // BranchIndex "2"; if none is true, BranchIndex stays "-1" and the run
                        // fails.
                        for (int i = 0; i < tool.Params.Outputs.Count; i++)
                        {
                            if (tool.Params.Outputs[$"Branch{i}"] != null && Convert.ToBoolean(tool.Params.Outputs[$"Branch{i}"]))
                            {
                                node.BranchIndex = i.ToString();
                                return;
                            }
                        }
                        node.Result = false;
                        Result = false;
                        Msg = $"[{key}]无满足条件的分支";
                    }
                    else
                    { node.Result = false; Result = false; return; }
                }
                catch (Exception e)
                {
                    node.Result = false;
                    Result = false;
                    Msg = $"[{key}]运行发生意外,{e.Message}";
                }
            }
        }

    }
}
