/*
 * Drives a flow's FlowPanel editor and its ProcessRunBll the way a user would: nodes are added by
 * AddNode or by clicking right-click menu items found through BuildMenu, linked by branch, then
 * run, saved and loaded. Each page test first points GlobalVar.strApplicationPath at a new GUID
 * temp folder, so charts and step files written by one test are not seen by another. StepFile and
 * every save depend on that global path, so NewPage must run first. Runs are checked through each
 * node's HasRun flag and the flow's Msg.
 */
using MyCameras;
using MyCommunicators;
using MyControls.Forms;
using MyFlowNode;
using MyProcesses.Processes;
using MyVision.Forms.Pages;
using Newtonsoft.Json;

namespace MyVision.Tests
{
    public class FlowPanelTests
    {
        /// <summary>
        /// Builds a flow named 流程1 with empty camera and communicator dictionaries; nothing is read
        /// from disk until Load is called.
        /// </summary>
        private static ProcessRunBll NewFlow() =>
            new ProcessRunBll("流程1", new ObservableConcurrentDictionary<string, BaseCamera>(), new ObservableConcurrentDictionary<string, BaseCommunicator>());

        /// <summary>
        /// On failure, Load's own message becomes the assertion text.
        /// </summary>
        private static ProcessRunBll LoadFlow()
        {
            var bll = NewFlow();
            Assert.True(bll.Load(out var msg), msg);
            return bll;
        }

        /// <summary>
        /// A new flow in a fresh folder, on its page as the program shows it.
        /// </summary>
        private static ProcessRunBll NewPage()
        {
            // The trailing separator is kept so that names appended to the path land inside the
            // new folder.
            GlobalVar.strApplicationPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            var bll = LoadFlow();
            // The ProcessPage object is not kept; the tests reach the editor through
            // bll.nodesControl afterwards.
            new ProcessPage(bll.Name, bll);
            return bll;
        }

        /// <summary>
        /// Step files sit in a folder named after the flow, one .json per step; for flow 流程1 and
        /// step 检测 this gives allProcessPath + 流程1\检测.json.
        /// </summary>
        private static string StepFile(ProcessRunBll bll, string step) => GlobalVar.allProcessPath + bll.Name + @"\" + step + ".json";

        /// <summary>
        /// Clicks the item reached by the texts in the right-click menu at the point.
        /// </summary>
        private static void Click(FlowPanel panel, Point at, params string[] texts)
        {
            // Each text must match exactly one item at its level, since Single throws on none or
            // several, and the next text is looked up in that item's drop-down; texts 控制, 开始 reach
            // the 开始 entry under 控制.
            var items = panel.BuildMenu(at).Items;
            ToolStripMenuItem item = null;
            foreach (var text in texts)
            {
                item = items.OfType<ToolStripMenuItem>().Single(i => i.Text == text);
                items = item.DropDownItems;
            }
            // Only the last item on the path is clicked; the items before it serve only as
            // lookups.
            item.PerformClick();
        }

        /// <summary>
        /// Runs open while a timer enters the name into RenameForm and closes any other dialog.
        /// </summary>
        private static void Answer(string name, Action open)
        {
            // A WinForms timer ticks on the UI message loop, so it can still fire while open() is
            // blocked inside a modal dialog's loop and answer that dialog.
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // ToList copies the open modal forms first, because closing one changes
                    // Application.OpenForms while the loop is running.
                    foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
                    {
                        if (form is RenameForm)
                        {
                            // RenameForm is expected to hold exactly one TextBox and one 确定
                            // button; any other visible modal form is closed unanswered so that
                            // open() can return.
                            form.Controls.OfType<TextBox>().Single().Text = name;
                            form.Controls.OfType<Button>().Single(b => b.Text == "确定").PerformClick();
                        }
                        else form.Close();
                    }
                };
                timer.Start();
                // The timer is disposed as soon as open returns, so it only answers dialogs shown
                // during this call.
                open();
            }
        }

        /// <summary>
        /// Nodes added with AddNode and linked each to the next by branch 0.
        /// </summary>
        private static List<FlowNode> Chain(ProcessRunBll bll, params string[] kinds)
        {
            // Nodes are stacked 100 pixels apart from (10,10), so node n (counting from 0) sits at
            // y = 10 + 100n; the tests click at (20,120) to reach the second node.
            var list = kinds.Select((k, i) => bll.nodesControl.AddNode(k, new Point(10, 10 + 100 * i))).ToList();
            // Branch 0 of each node links to the Text that AddNode gave the following node, such
            // as 脚本1.
            for (int i = 1; i < list.Count; i++) bll.nodesControl.Connect(list[i - 1].Text, "0", list[i].Text);
            return list;
        }

        [Fact]
        public void Run_FollowsTheBranchTheScriptChose()
        {
            var bll = NewPage();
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

            // The branch script sets Branch1 true, so control goes to fail, whose script throws:
            // Run returns false, pass never runs, end still runs and Msg carries the thrown text.
            Assert.False(bll.Run());

            Assert.False(pass.HasRun);
            Assert.True(fail.HasRun);
            Assert.True(end.HasRun);
            Assert.Contains("不合格", bll.Msg);
            Assert.Equal(1, bll.total);
        }

        [Fact]
        public void SaveLoad_KeepsTheChartDrawnWithTheMenus()
        {
            var bll = NewPage();
            var panel = bll.nodesControl;
            // Menu-placed nodes appear at the clicked point; the checks below expect the names
            // 开始1, 多分支1, 脚本1, 结束1 and 结束 at exactly (200,200).
            Click(panel, new Point(10, 10), "控制", "开始");
            Click(panel, new Point(10, 100), "控制", "多分支");
            Click(panel, new Point(10, 200), "工具", "脚本");
            Click(panel, new Point(200, 200), "控制", "结束");
            // (20,110) falls inside the 多分支 node placed at (10,100), so clicks there open that
            // node's menu.
            var branch = new Point(20, 110);
            // Under 连接 the path picks a branch and then a target node, so 分支0 then 多分支1 links
            // branch 0 of 开始1 to the 多分支 node.
            Click(panel, new Point(20, 20), "连接", "分支0", "多分支1");
            // 添加分支 raises 多分支1 from two branches to three, which makes 分支2 available for the link
            // below.
            Click(panel, branch, "添加分支");
            Click(panel, branch, "连接", "分支0", "脚本1");
            Click(panel, branch, "连接", "分支2", "结束1");
            // 跳过 sets the 脚本 node's Break flag, which has to survive the save and load.
            Click(panel, new Point(20, 210), "跳过");
            Click(panel, new Point(20, 210), "连接", "分支0", "结束1");
            Assert.True(bll.Save(out var msg), msg);

            var loaded = LoadFlow();

            var nodes = loaded.nodesControl.GetAllNodes();
            // Comparing the JSON of both node maps checks every serialized field at once; the
            // checks below then name the values that matter.
            Assert.Equal(JsonConvert.SerializeObject(panel.GetAllNodes()), JsonConvert.SerializeObject(nodes));
            Assert.Equal(new[] { "开始1", "多分支1", "脚本1", "结束1" }, nodes.Keys);
            Assert.Equal(3, nodes["多分支1"].BranchCount);
            Assert.Equal("结束1", nodes["多分支1"].Links["2"]);
            Assert.True(nodes["脚本1"].Break);
            Assert.Equal(new Point(200, 200), nodes["结束1"].Location);
            // After loading, the step behind 多分支1 must also hold three outputs, one for each
            // branch.
            Assert.Equal(3, loaded.GetSteps()["多分支1"].Params.Outputs.Count);
        }

        [Fact]
        public void Load_ReportsADamagedChart()
        {
            var bll = NewPage();
            // Truncated JSON is written over the chart file, so the next Load has to return false
            // with 文件损坏 in its message.
            File.WriteAllText(bll.allProcessPath, "[{\"Text\":");

            Assert.False(NewFlow().Load(out var msg));
            Assert.Contains("文件损坏", msg);
        }

        [Fact]
        public void Run_FailsWithoutStart()
        {
            var bll = NewPage();
            // The chain has no 开始 node, so Run has to fail and report 没有开始节点.
            Chain(bll, "脚本", "结束");

            Assert.False(bll.Run());
            Assert.Contains("没有开始节点", bll.Msg);
        }

        [Fact]
        public void Run_FailsOnABranchWithoutLink()
        {
            var bll = NewPage();
            // Only branch 0 of 分支1 is linked; the script picks branch 1, so Run stops naming that
            // node and branch, and 结束 never runs.
            var chain = Chain(bll, "开始", "分支", "结束");
            ((ScriptTool)bll.GetSteps()[chain[1].Text]).Script = "Outputs[\"Branch0\"] = false; Outputs[\"Branch1\"] = true;";

            Assert.False(bll.Run());
            Assert.Contains("[分支1]分支1没有连接", bll.Msg);
            Assert.False(chain[2].HasRun);
        }

        [Fact]
        public void Run_PassesASkippedNodeWithoutRunningItsStep()
        {
            var bll = NewPage();
            var chain = Chain(bll, "开始", "脚本", "结束");
            ((ScriptTool)bll.GetSteps()[chain[1].Text]).Script = "throw new Exception(\"不该运行\");";
            // (20,120) is on 脚本1; once it is skipped, its throwing script must not run, yet the
            // node counts as run and the flow goes on to 结束.
            Click(bll.nodesControl, new Point(20, 120), "跳过");

            Assert.True(bll.Run(), bll.Msg);
            Assert.True(chain[1].HasRun);
            Assert.True(chain[2].HasRun);
        }

        [Fact]
        public void NodeMenu_CopyRenameDelete_ReachTheStepsAndLinks()
        {
            var bll = NewPage();
            var panel = bll.nodesControl;
            var chain = Chain(bll, "开始", "脚本", "结束");
            ((ScriptTool)bll.GetSteps()["脚本1"]).Script = "Outputs[\"x\"] = 1;";
            // Saving first puts the steps on disk, so the rename and delete below have step files
            // to act on.
            Assert.True(bll.Save(out var msg), msg);
            var on = new Point(20, 120);

            Click(panel, on, "跳过");
            // The copy takes the next free name 脚本2 and carries over both the Break flag and the
            // script of 脚本1.
            Click(panel, on, "复制");
            Assert.True(panel.GetAllNodes()["脚本2"].Break);
            Assert.Equal("Outputs[\"x\"] = 1;", ((ScriptTool)bll.GetSteps()["脚本2"]).Script);

            // 脚本2 is already taken by the copy, so the rename must be refused: the node keeps 脚本1
            // and the count stays at 3 chained nodes plus the copy, 4.
            Answer("脚本2", () => Click(panel, on, "重命名"));
            Assert.Equal("脚本1", chain[1].Text);
            Assert.Equal(4, panel.GetAllNodes().Count);

            // A valid rename has to update the link from 开始1, re-key the step and leave a 检测.json
            // file.
            Answer("检测", () => Click(panel, on, "重命名"));
            Assert.Equal("检测", chain[0].Links["0"]);
            Assert.False(bll.GetSteps().ContainsKey("脚本1"));
            Assert.True(File.Exists(StepFile(bll, "检测")));

            // Deleting removes the node, the link that points to it, its step and its file.
            Click(panel, on, "删除");
            Assert.Empty(chain[0].Links);
            Assert.False(panel.GetAllNodes().ContainsKey("检测"));
            Assert.False(bll.GetSteps().ContainsKey("检测"));
            Assert.False(File.Exists(StepFile(bll, "检测")));
        }

        [Fact]
        public void BranchMenu_KeepsNodeAndStepInStep()
        {
            var bll = NewPage();
            var panel = bll.nodesControl;
            var chain = Chain(bll, "多分支", "结束");
            var at = new Point(20, 20);
            // outputs is the step's own Outputs collection, so branch edits made through the menu
            // show up in it without looking it up again.
            var outputs = bll.GetSteps()[chain[0].Text].Params.Outputs;
            Assert.Equal(2, chain[0].BranchCount);
            Assert.Equal(2, outputs.Count);

            // Branch 1 is linked first, so the test can check that removing that branch also drops
            // its link.
            Click(panel, at, "连接", "分支1", "结束1");
            Click(panel, at, "删除分支");
            // Starting from two branches, the test expects one branch to remain after two
            // removals.
            Click(panel, at, "删除分支");
            Assert.Equal(1, chain[0].BranchCount);
            Assert.Equal(1, outputs.Count);
            Assert.False(chain[0].Links.ContainsKey("1"));

            Click(panel, at, "添加分支");
            Assert.Equal(2, chain[0].BranchCount);
            // The re-added branch brings back the output Branch1, the index that follows the
            // remaining branch.
            Assert.True(outputs.Contains("Branch1"));
        }
    }
}
