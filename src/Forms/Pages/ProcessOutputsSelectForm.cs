/*
 * Builds a tree of variable names in a borderless dialog and records the one picked in
 * SelectedOutput as the dialog closes. The tree has a "无" (none) entry, a "全局变量" group of names
 * from IProcess.dicGlobalVars, and, for each process except the one named ProcessName, a node with
 * Inputs and Outputs groups filled from the two mappings. The caller reads SelectedOutput
 * afterwards; cancel or the "无" entry leave it empty.
 */
using MyProcesses;
using System.Collections.Concurrent;

namespace MyVision.Forms.Pages
{
    public partial class ProcessOutputsSelectForm : Form
    {
        /// <summary>
        /// Empty means no variable chosen; only the OK handler sets it to a node's text.
        /// </summary>
        public string SelectedOutput = string.Empty; // 保存用户选择的输出变量

        // 不带参数的构造函数
        public ProcessOutputsSelectForm()
        {
            InitializeComponent();
        }

        // 自定义构造函数，接收 dicInputs 和 dicOutputs
        public ProcessOutputsSelectForm(
            ConcurrentDictionary<string, List<Tuple<string, string>>> dicInputsMapping,
            ConcurrentDictionary<string, List<string>> dicOutputsMapping,
            string ProcessName = "")
        {
            InitializeComponent();

            // 清空节点避免多次初始化导致重复添加
            treeViewOutputs.Nodes.Clear();

            // 添加"无"选项
            TreeNode node = new TreeNode("无");
            treeViewOutputs.Nodes.Add(node);

            // 添加全局变量
            TreeNode globalVarsNode = new TreeNode("全局变量");
            // Names are read once here, so globals added after construction are not listed.
            foreach (var Name in IProcess.dicGlobalVars.Keys)
            {
                TreeNode globalVarNode = new TreeNode(Name);
                globalVarsNode.Nodes.Add(globalVarNode);
            }
            treeViewOutputs.Nodes.Add(globalVarsNode);

            //添加流程
            foreach (var TempKey in dicOutputsMapping)
            {
                // With the default empty ProcessName every process is listed, unless one is keyed
                // by an empty string.
                if (ProcessName != TempKey.Key)
                {
                    TreeNode ProcessNode = new TreeNode(TempKey.Key);
                    TreeNode ProcessInputNode = new TreeNode("Inputs");
                    // Every key in the outputs mapping must also be in the inputs mapping, or this
                    // indexer throws KeyNotFoundException.
                    List<Tuple<string, string>> ProcessInputVars = dicInputsMapping[TempKey.Key];
                    foreach (var TempProcessInput in ProcessInputVars)
                    {
                        // Only Item1 of each input tuple is shown and can be returned.
                        TreeNode InputNode = new TreeNode(TempProcessInput.Item1);
                        ProcessInputNode.Nodes.Add(InputNode);
                    }
                    TreeNode ProcessOutputNode = new TreeNode("Outputs");
                    List<string> Outputs = TempKey.Value;
                    foreach (var Output in Outputs)
                    {
                        TreeNode OutputNode = new TreeNode(Output);
                        ProcessOutputNode.Nodes.Add(OutputNode);
                    }
                    ProcessNode.Nodes.Add(ProcessInputNode);
                    ProcessNode.Nodes.Add(ProcessOutputNode);
                    treeViewOutputs.Nodes.Add(ProcessNode);
                }
            }
        }

        // 确定按钮点击事件
        private void uiButtonOK_Click(object sender, EventArgs e)
        {
            // With nothing selected the click does nothing and the dialog stays open.
            if (treeViewOutputs.SelectedNode == null) return;

            if (treeViewOutputs.SelectedNode.Text == "无")
            {
                SelectedOutput = string.Empty;
                this.Close();
                return;
            }

            // Top-level nodes (the global group and each step) and a step's Inputs/Outputs groups
            // keep the dialog open; a global variable or a step's variable is returned.
            var parent = treeViewOutputs.SelectedNode.Parent;
            // Example: a step's "Outputs" node has the step node as parent, whose Parent is null
            // and whose text isn't "全局变量", so nothing happens; an output under it has a
            // grandparent and is returned.
            if (parent != null && (parent.Parent != null || parent.Text == "全局变量"))
            {
                SelectedOutput = treeViewOutputs.SelectedNode.Text;
                this.Close();
            }
        }

        // 取消按钮点击事件
        private void uiButtonCancel_Click(object sender, EventArgs e)
        {
            SelectedOutput = string.Empty;
            this.Close();
        }
    }
}
