/*
 * Flow control nodes: 开始 resets the shared run state and clears the display window, 结束 closes the
 * run and computes RunTime from StartTime, and 分支 runs a ScriptTool and picks the outgoing branch
 * from its Branch outputs.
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
        //开始
        [NodeAttribute("开始", "控制", "Logic", "开始")]
        public override void 开始(FlowNode node)
        {
            // Result starts true and only failing nodes set it false, so a run with no failures
            // ends with the success message at the end node.
            StartTime = DateTime.Now;
            RunTime = 0;
            Result = true;
            bRuning = true;
            bCompleted = false;
            Msg = string.Empty;
            HOperatorSet.ClearWindow(hWindowControl.HalconWindow);
            HOperatorSet.SetColor(hWindowControl.HalconWindow, "green");
        }

        //结束 
        [NodeAttribute("结束", "控制", "Logic", "结束")]
        public override void 结束(FlowNode node)
        {
            bRuning = false;
            bCompleted = true;
            if (Result) Msg = "运行成功";
            // Elapsed milliseconds since the start node ran; a run lasting a quarter second gives
            // 250.
            RunTime = (DateTime.Now - StartTime).TotalMilliseconds;
        }

        //分支
        [NodeAttribute("分支", "控制", "Logic", "分支")]
        public override void 分支(FlowNode node)
        {
            string key = node.Text;//获取工序名称
            node.BranchIndex = "-1";//设定分支为-1，以防进程异常
            node.Result = true;
            try
            {
                if (dicContext.ContainsKey(key) && dicContext[key] is ScriptTool tool)//切换工具
                {
                    UpdataInputs(tool);
                    #region  跳过运行
                    if (node.Break == true)
                    {
                        node.BranchIndex = "0";
                        node.Result = true;
                        tool.Result = true;
                        tool.Msg = string.Empty;
                        return;
                    }
                    #endregion
                    // At least two outputs are required before running. Outputs are read by the
                    // names Branch0, Branch1 and so on, and the first one that converts to true
                    // picks the branch; for example, Branch0 false and Branch1 true gives
                    // BranchIndex "1".
                    if (tool.Params.Outputs.Count < 2)
                    {
                        node.Result = false;
                        Result = false;
                        Msg = $"[{key}]分支数量不为2";
                        return;
                    }
                    bool result = tool.Run();
                    // A failed run replaces Msg instead of appending to it, and the branch scan
                    // below still runs, so a failed tool with a true branch output still routes
                    // the node.
                    if (!result)
                    {
                        node.Result = false;
                        Result = false;
                        Msg = $"[{key}]{tool.Msg}";//记录原因
                    }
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
                {
                    node.Result = false;
                    Result = false;
                }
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
