/*
 * Checks steps end to end inside a loaded flow: scripts fed through input mappings, the editor's
 * input, edit and rename actions, saving and reloading step values, copying, and a VisionPro step
 * loaded from a block file. Each flow gets a new GUID temp application path, so step files and
 * settings start out empty. Editor actions are private delegate fields of FlowPanel raised by
 * reflection. The modal dialogs they open are driven by a timer that WhenShown sets up before the
 * action is raised. Mappings are lists of (target input, source) string pairs keyed by step name.
 */
using Cognex.VisionPro;
using Cognex.VisionPro.ToolBlock;
using HalconDotNet;
using MyCameras;
using MyCommunicators;
using MyFlowNode;
using MyProcesses;
using MyProcesses.Alogrithms;
using MyProcesses.Alogrithms.VisionPro;
using MyProcesses.Processes;
using MyVision.Forms.Pages;
using System.Reflection;

namespace MyVision.Tests
{
    public class StepTests
    {
        /// <summary>
        /// This uses the same fresh-folder setup as the page tests, but the ProcessPage is handed
        /// back because copying is done through it.
        /// </summary>
        private static ProcessRunBll NewFlow(out ProcessPage page, string name = "流程1")
        {
            GlobalVar.strApplicationPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            var bll = new ProcessRunBll(name, new ObservableConcurrentDictionary<string, BaseCamera>(), new ObservableConcurrentDictionary<string, BaseCommunicator>());
            Assert.True(bll.Load(out var msg), msg);
            page = new ProcessPage(name, bll);
            return bll;
        }

        /// <summary>
        /// This folder holds a flow's step and block files, for example allProcessPath + 流程1\.
        /// </summary>
        private static string FlowFolder(ProcessRunBll bll) => GlobalVar.allProcessPath + bll.Name + @"\";

        // The flow editor raises its actions from its menus; the tests raise them the same way.
        private static void Raise(FlowPanel panel, string action, params object[] args) =>
            ((Delegate)typeof(FlowPanel).GetField(action, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel)).DynamicInvoke(args);

        // Drives a modal dialog once it shows; it is closed in any case, so a failure cannot hang.
        private static void WhenShown<T>(Action<T> act) where T : Form
        {
            // The timer starts before the action that opens the dialog and checks every 50 ms
            // until a visible form of type T exists; it stops first so act runs only once.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.OfType<T>().FirstOrDefault();
                // A form that is listed but not yet visible is passed over, so act never touches a
                // dialog before it is shown.
                if (form == null || !form.Visible) return;
                timer.Stop();
                try { act(form); }
                finally { if (!form.IsDisposed) form.Close(); }
            };
            timer.Start();
        }

        /// <summary>
        /// Walks the control tree depth first, each control before its children, so buttons and
        /// grids nested in panels and group boxes are found.
        /// </summary>
        private static IEnumerable<Control> All(Control control) =>
            control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        private static void Click(Form form, string text) => All(form).OfType<Button>().First(b => b.Text == text).PerformClick();

        /// <summary>
        /// Replaces the source of one existing mapping in place, so the input's entry must already
        /// exist; UpdataInputsAndOutputs is called first to create it.
        /// </summary>
        private static void Wire(ProcessRunBll bll, string target, string input, string source)
        {
            var list = bll.dicInputsMapping[target];
            // Entries are named target.Inputs.input, for example 脚本2.Inputs.面积.
            int i = list.FindIndex(m => m.Item1 == $"{target}.Inputs.{input}");
            list[i] = Tuple.Create(list[i].Item1, source);
        }

        [Fact]
        public void Run_FeedsAScriptFromAnotherStepsImageOutputAndResult()
        {
            var bll = NewFlow(out _);
            var panel = bll.nodesControl;
            // Four nodes, 70 pixels apart, are linked in a line: 开始, 脚本1, 脚本2, 结束.
            var nodes = new[] { "开始", "脚本", "脚本", "结束" }.Select((k, i) => panel.AddNode(k, new Point(10, 10 + 70 * i))).ToList();
            for (int i = 0; i < 3; i++) panel.Connect(nodes[i].Text, "0", nodes[i + 1].Text);
            var source = (ScriptTool)bll.GetSteps()["脚本1"];
            var target = (ScriptTool)bll.GetSteps()["脚本2"];
            source.Script = "Outputs[\"面积\"] = 12.5;";
            // A 4×4 bitmap as 脚本1's output image lets the test check that 脚本2 receives that same
            // object.
            source.OutputImage = new Bitmap(4, 4);
            target.Script = "Outputs[\"两倍\"] = Convert.ToDouble(Inputs[\"面积\"]) * 2;";
            target.Params.Inputs.Add("面积", 0.0);
            // Result and 上次结果 are declared only so they can be fed from 脚本1's Result and the
            // global 流程0.Result.
            target.Params.Inputs.Add("Result", false);
            target.Params.Inputs.Add("上次结果", false);
            // A global for another flow is seeded so 上次结果 has a source to read.
            IProcess.dicGlobalVars["流程0.Result"] = true;
            // Creates mapping entries for the inputs just added, which Wire then edits.
            bll.UpdataInputsAndOutputs("脚本2", target);
            Wire(bll, "脚本2", "Image", "脚本1.Outputs.Image");
            Wire(bll, "脚本2", "面积", "脚本1.Outputs.面积");
            Wire(bll, "脚本2", "Result", "脚本1.Outputs.Result");
            Wire(bll, "脚本2", "上次结果", "流程0.Result");
            bll.SaveInputs();

            // After the run, 脚本2 should see 面积 = 12.5 and output 两倍 = 12.5 × 2 = 25.0.
            Assert.True(bll.Run(), bll.Msg);

            Assert.Same(source.OutputImage, target.InputImage);
            Assert.Equal(12.5, target.Params.Inputs["面积"]);
            Assert.Equal(true, target.Params.Inputs["Result"]);
            Assert.Equal(true, target.Params.Inputs["上次结果"]);
            Assert.Equal(25.0, target.Params.Outputs["两倍"]);
            // ProcessRunBll.Run publishes the flow's result; the output picker lists it.
            var picker = new ProcessOutputsSelectForm(bll.dicInputsMapping, bll.dicOutputsMapping, "");
            var tree = All(picker).OfType<TreeView>().Single();
            // Globals are listed under 全局变量 with the flow name as prefix, here 流程1.Result and
            // 流程1.Msg.
            var globals = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "全局变量").Nodes.Cast<TreeNode>().Select(n => n.Text).ToList();
            Assert.Contains("流程1.Result", globals);
            Assert.Contains("流程1.Msg", globals);
            // A step's Outputs group is no variable: 确定 returns nothing for it.
            picker.Show();
            tree.SelectedNode = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "脚本1").Nodes.Cast<TreeNode>().Single(n => n.Text == "Outputs");
            Click(picker, "确定");
            Assert.Equal(string.Empty, picker.SelectedOutput);
            picker.Close();
        }

        [Fact]
        public void 输入输出_WritesTheChosenSourceAndSavesIt()
        {
            var bll = NewFlow(out _);
            bll.nodesControl.AddNode("脚本", new Point(10, 10));
            bll.nodesControl.AddNode("脚本", new Point(10, 80));
            // 脚本2 gets the input 面积 and a mapping entry for it, so the input form's grid has a row
            // for it.
            var target = bll.GetSteps()["脚本2"];
            target.Params.Inputs.Add("面积", 0.0);
            bll.UpdataInputsAndOutputs("脚本2", target);
            WhenShown<ProcessInputsSelectForm>(form =>
            {
                var grid = All(form).OfType<DataGridView>().Single();
                var row = grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == "脚本2.Inputs.面积");
                // The test expects the sources offered in column 1 to leave out 脚本2's own Branch0
                // output.
                Assert.DoesNotContain("脚本2.Outputs.Branch0", ((DataGridViewComboBoxColumn)grid.Columns[1]).Items.Cast<string>());
                row.Cells[1].Value = "脚本1.Outputs.Branch0";
                Click(form, "确定");
            });

            // Raising InAndOutNodeAction for 脚本2 opens the form that the timer above fills in and
            // confirms.
            Raise(bll.nodesControl, "InAndOutNodeAction", "脚本2");

            Assert.Contains(Tuple.Create("脚本2.Inputs.面积", "脚本1.Outputs.Branch0"), bll.dicInputsMapping["脚本2"]);
            // The choice is also written to the input settings file, not only kept in memory.
            Assert.Contains("脚本1.Outputs.Branch0", File.ReadAllText(bll.allProcessInputsSettingPath));
        }

        [Fact]
        public void 编辑_SavesTheScriptAndANewInputWhichGetsAMapping()
        {
            var bll = NewFlow(out _);
            bll.nodesControl.AddNode("脚本", new Point(10, 10));
            // The edit form is expected to have a single TextBox for the script and a 输入 group
            // whose grid takes name and value rows.
            WhenShown<ProcessEditForm>(form =>
            {
                All(form).OfType<TextBox>().Single().Text = "Outputs[\"Branch0\"] = Inputs[\"数量\"];";
                var inputs = All(form).OfType<GroupBox>().Single(g => g.Text == "输入").Controls.OfType<DataGridView>().Single();
                // The value is entered as the text "5" and is expected back as the long 5L.
                inputs.Rows.Add("数量", "5");
                Click(form, "保存");
            });

            Raise(bll.nodesControl, "EditNodeAction", "脚本1");

            var step = (ScriptTool)bll.GetSteps()["脚本1"];
            Assert.Equal("Outputs[\"Branch0\"] = Inputs[\"数量\"];", step.Script);
            Assert.Equal(5L, step.Params.Inputs["数量"]);
            Assert.Equal(true, step.Params.Outputs["Branch0"]);
            // An input added through the form also gets a mapping entry.
            Assert.Contains(bll.dicInputsMapping["脚本1"], m => m.Item1 == "脚本1.Inputs.数量");
        }

        [Fact]
        public void Restart_KeepsTheScriptAndTheValuesTypes()
        {
            var bll = NewFlow(out _);
            bll.nodesControl.AddNode("脚本", new Point(10, 10));
            var step = (ScriptTool)bll.GetSteps()["脚本1"];
            step.Script = "Outputs[\"Branch0\"] = true;";
            step.Params.Inputs.Add("数量", 5);
            step.Params.Inputs.Add("阈值", 2.5);
            step.Params.Inputs.Add("启用", true);
            step.Params.Outputs.Add("结论", "OK");
            Assert.True(bll.Save(out var msg), msg);

            // A second ProcessRunBll with the same name and the same device dictionaries reads
            // back what was saved.
            var again = new ProcessRunBll("流程1", bll.dicCameras, bll.dicCommunicators);
            Assert.True(again.Load(out msg), msg);

            var loaded = (ScriptTool)again.GetSteps()["脚本1"];
            Assert.Equal(step.Script, loaded.Script);
            // The int 5 comes back as the long 5L, while the double and the bool keep their types.
            Assert.Equal(new object[] { 5L, 2.5, true }, loaded.Params.Inputs.Select(p => p.Value));
            // Two outputs holding true and false come before 结论, so a new 脚本 step already carries
            // two outputs.
            Assert.Equal(new object[] { true, false, "OK" }, loaded.Params.Outputs.Select(p => p.Value));
        }

        [Fact]
        public void 复制和重命名_KeepTheStepsSettingsAndFiles()
        {
            var bll = NewFlow(out var page);
            bll.nodesControl.AddNode("脚本", new Point(10, 10));
            var step = (ScriptTool)bll.GetSteps()["脚本1"];
            step.Script = "Outputs[\"Branch0\"] = true;";
            step.Params.Inputs.Add("数量", 5L);
            Assert.True(bll.Save(out var msg), msg);

            // CopyProcess copies step 脚本1 to 脚本2 of kind 脚本; the rename then acts on the copy.
            page.CopyProcess("脚本1", "脚本2", "脚本");
            Raise(bll.nodesControl, "RenameNodeAction", "脚本2", "检查");

            var renamed = (ScriptTool)bll.GetSteps()["检查"];
            Assert.Equal("检查", renamed.strProcessName);
            Assert.Equal(step.Script, renamed.Script);
            Assert.Equal(5L, renamed.Params.Inputs["数量"]);
            // The rename moves the step file: 检查.json exists and 脚本2.json is gone.
            Assert.True(File.Exists(FlowFolder(bll) + "检查.json"));
            Assert.False(File.Exists(FlowFolder(bll) + "脚本2.json"));
        }

        [Fact]
        public void VisionPro_LoadsItsBlockRunsAndKeepsItAfterARename()
        {
            var bll = NewFlow(out _);
            // The block file is written under the name the step will get, VisionPro_Tool1.vpp,
            // before AddNode creates that step.
            Directory.CreateDirectory(FlowFolder(bll));
            var block = new CogToolBlock();
            // The block's one output, 数量 = 3L, is what the step has to copy into its Outputs after
            // a run.
            block.Outputs.Add(new CogToolBlockTerminal("数量", 3L));
            CogSerializer.SaveObjectToFile(block, FlowFolder(bll) + "VisionPro_Tool1.vpp");
            bll.nodesControl.AddNode("VisionPro_Tool", new Point(10, 10));
            var tool = (VisionProTool)bll.GetSteps()["VisionPro_Tool1"];
            // The input is converted to a HALCON HObject of 200 × 800 pixels, and the output has
            // to come back as a Bitmap of the same size.
            TAlgorithm.Bitmap2HObject(new Bitmap(200, 800), out HObject image);
            tool.InputImage = image;

            Assert.True(tool.Run(), tool.Msg);
            Assert.Equal(3L, tool.Params.Outputs["数量"]);
            Assert.Equal(new Size(200, 800), ((Bitmap)tool.OutputImage).Size);
            // A layout that lists the step under 记录图像 draws its outputs (yellow) over the image,
            // from a tenth of its height down.
            var layout = new MyVision.Forms.Pages.SettingPage.Layout { ProcessName = "流程1", InputImage = "VisionPro_Tool1", RecordImage = "VisionPro_Tool1" };
            // GetImage must build a record image for a layout that names the step under both
            // InputImage and RecordImage.
            Assert.True(bll.GetImage(layout, out _, out HObject record));
            // The record is written to a temp PNG file so its pixels can be read with
            // System.Drawing.
            string file = Path.GetTempFileName();
            HOperatorSet.WriteImage(record, "png", 0, file);
            // A tenth of the 800-pixel height is row 80, so the check scans rows 80 to 119, 200 ×
            // 40 pixels, for one with high red and green and low blue.
            using (var drawn = new Bitmap(file))
                Assert.Contains(Enumerable.Range(0, 200 * 40).Select(i => drawn.GetPixel(i % 200, 80 + i / 200)), c => c.R > 200 && c.G > 200 && c.B < 80);

            // Opening the editor shows a form titled with the step name, which the rename has to
            // close.
            Raise(bll.nodesControl, "EditNodeAction", "VisionPro_Tool1");
            Assert.Contains(Application.OpenForms.Cast<Form>(), f => f.Text == "VisionPro_Tool1");
            Raise(bll.nodesControl, "RenameNodeAction", "VisionPro_Tool1", "定位");

            Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f.Text == "VisionPro_Tool1");
            tool = (VisionProTool)bll.GetSteps()["定位"];
            Assert.Equal("定位", tool.strProcessName);
            // Removing 数量 first shows that the next run fills it again from the renamed block,
            // this time fed a plain Bitmap.
            tool.Params.Outputs.Remove("数量");
            tool.InputImage = new Bitmap(2, 2);
            Assert.True(tool.Run(), tool.Msg);
            Assert.Equal(3L, tool.Params.Outputs["数量"]);
            // With no input image the run has to fail with the VisionPro运行失败 message.
            tool.InputImage = null;
            Assert.False(tool.Run());
            Assert.Contains("VisionPro运行失败", tool.Msg);
        }
    }
}
