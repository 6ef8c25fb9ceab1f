/*
 * Runs ScriptTool steps directly through a ProcessContext, with no flow page, checking how the 分支
 * handler turns the Branch outputs a script sets into the node's chosen branch and how a compile
 * error is reported. Each test registers the tool in dicContext under the node's Text and calls 开始
 * with an empty node before 分支.
 */
using MyCameras;
using MyCommunicators;
using MyFlowNode;
using MyProcesses.Processes;
using System.Collections.Concurrent;

namespace MyVision.Tests
{
    public class ScriptToolTests
    {
        private static ProcessContext NewContext() => new ProcessContext(
            new ObservableConcurrentDictionary<string, BaseCamera>(), new ObservableConcurrentDictionary<string, BaseCommunicator>(),
            new ConcurrentDictionary<string, List<Tuple<string, string>>>(), new ConcurrentDictionary<string, List<string>>());

        private static ScriptTool Branch(string script)
        {
            var tool = new ScriptTool { strProcessName = "分支1", Script = script };
            // Branch0 true and Branch1 false are only starting values, which the scripts
            // overwrite.
            tool.Params.Outputs.Add("Branch0", true);
            tool.Params.Outputs.Add("Branch1", false);
            return tool;
        }

        [Fact]
        public void 分支_TakesTheBranchTheScriptSets()
        {
            var context = NewContext();
            // With input 数量 = 5 the script sets Branch1 to 5 > 3, which is true, so the node's
            // BranchIndex must be "1" and both results true.
            var tool = Branch("Outputs[\"Branch0\"] = false; Outputs[\"Branch1\"] = Convert.ToInt32(Inputs[\"数量\"]) > 3;");
            tool.Params.Inputs.Add("数量", 5);
            context.dicContext.TryAdd(tool.strProcessName, tool);
            var node = new FlowNode { Text = "分支1", Description = "分支" };
            context.开始(new FlowNode());

            context.分支(node);

            Assert.Equal("1", node.BranchIndex);
            Assert.True(node.Result);
            Assert.True(context.Result);
        }

        [Fact]
        public void 分支_ScriptThatDoesNotCompileFailsWithTheCompilerMessage()
        {
            var context = NewContext();
            // The assignment has no right-hand side, so it cannot compile; the message has to
            // carry the compile failure and the line, 第1行.
            var tool = Branch("Outputs[\"Branch1\"] = ;");
            context.dicContext.TryAdd(tool.strProcessName, tool);
            var node = new FlowNode { Text = "分支1", Description = "分支" };
            context.开始(new FlowNode());

            context.分支(node);

            Assert.False(node.Result);
            Assert.False(context.Result);
            Assert.Contains("脚本编译失败", context.Msg);
            Assert.Contains("第1行", context.Msg);
        }
    }
}
