using MyCameras;
using MyCommunicators;
using MyProcesses.Processes;

namespace MyVision.Tests
{
    public class FlowRunTests
    {
        [Fact]
        public void Run_FollowsTheBranchTheScriptChose()
        {
            GlobalVar.strApplicationPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            var bll = new ProcessRunBll("流程1", new ObservableConcurrentDictionary<string, BaseCamera>(), new ObservableConcurrentDictionary<string, BaseCommunicator>());
            Assert.True(bll.Load(out var msg), msg);
            bll.nodesControl.AddNodeAction += (name, kind) => bll.AddStep(bll.Name, name, ProcessRunBll.Node2ToolClassName(kind), "");
            var panel = bll.nodesControl;
            var start = panel.AddNode("开始", new Point(10, 10));
            var branch = panel.AddNode("分支", new Point(10, 80));
            var pass = panel.AddNode("脚本", new Point(10, 150));
            var fail = panel.AddNode("脚本", new Point(200, 150));
            var end = panel.AddNode("结束", new Point(10, 220));
            panel.Connect(start.Text, "0", branch.Text);
            panel.Connect(branch.Text, "0", pass.Text);
            panel.Connect(branch.Text, "1", fail.Text);
            panel.Connect(pass.Text, "0", end.Text);
            panel.Connect(fail.Text, "0", end.Text);
            ((ScriptTool)bll.GetSteps()[branch.Text]).Script = "Outputs[\"Branch0\"] = false; Outputs[\"Branch1\"] = true;";
            ((ScriptTool)bll.GetSteps()[fail.Text]).Script = "throw new Exception(\"不合格\");";

            Assert.False(bll.Run());

            Assert.False(pass.HasRun);
            Assert.True(fail.HasRun);
            Assert.True(end.HasRun);
            Assert.Contains("不合格", bll.Msg);
            Assert.Equal(1, bll.total);
        }
    }
}
