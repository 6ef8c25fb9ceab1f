using MyProcesses.Processes;
using System.Globalization;

namespace MyProcesses
{
    /// <summary>
    /// Edits a step's inputs and outputs (a Name/Value row each; rows can be added and deleted)
    /// and, for a ScriptTool, its script. 保存 writes the step to path and closes with hasChanged
    /// set; the caller reads the step back from path.
    /// </summary>
    public class ProcessEditForm : Form
    {
        public bool hasChanged = false;

        private readonly IProcess process;
        private readonly string path;
        private readonly DataGridView inputsGrid;
        private readonly DataGridView outputsGrid;
        private readonly TextBox scriptBox;

        public ProcessEditForm(IProcess process, string path)
        {
            this.process = process;
            this.path = path;
            Text = process.strProcessName;
            Size = new Size(900, 650);
            StartPosition = FormStartPosition.CenterParent;

            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 3 };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, process is ScriptTool ? 40F : 100F));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, process is ScriptTool ? 60F : 0F));
            inputsGrid = AddGrid(layout, "输入", process.Params.Inputs, 0);
            outputsGrid = AddGrid(layout, "输出", process.Params.Outputs, 1);
            if (process is ScriptTool script)
            {
                scriptBox = new TextBox
                {
                    Multiline = true,
                    Dock = DockStyle.Fill,
                    AcceptsReturn = true,
                    AcceptsTab = true,
                    ScrollBars = ScrollBars.Both,
                    WordWrap = false,
                    Font = new Font(FontFamily.GenericMonospace, 11F),
                    Text = script.Script ?? string.Empty
                };
                // The script box sits in the table itself: Mono lays out a multi-line TextBox
                // docked in a GroupBox as a single line.
                layout.Controls.Add(new Label { Text = "脚本", AutoSize = true }, 0, 1);
                layout.Controls.Add(scriptBox, 0, 2);
                layout.SetColumnSpan(scriptBox, 2);
            }

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 44, FlowDirection = FlowDirection.RightToLeft };
            var cancel = new Button { Text = "取消", Size = new Size(100, 34) };
            cancel.Click += (s, e) => Close();
            var save = new Button { Text = "保存", Size = new Size(100, 34) };
            save.Click += (s, e) => SaveProcess();
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(save);

            Controls.Add(layout);
            Controls.Add(buttons);
        }

        private static DataGridView AddGrid(TableLayoutPanel layout, string title, ProcessParamCollection values, int column)
        {
            var grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = true,
                AllowUserToDeleteRows = true,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            grid.Columns.Add("名称", "名称");
            grid.Columns.Add("值", "值");
            foreach (var value in values)
                grid.Rows.Add(value.Name, ProcessParams.ConvertToString(value.Value));
            var group = new GroupBox { Text = title, Dock = DockStyle.Fill };
            group.Controls.Add(grid);
            layout.Controls.Add(group, column, 0);
            return grid;
        }

        /// <summary>
        /// A row whose text is unchanged keeps its value as it was (a list, or a double that reads
        /// as a whole number); a new text becomes the number, true/false or text it reads as.
        /// Rows without a name are left out.
        /// </summary>
        private static ProcessParamCollection Collect(DataGridView grid, ProcessParamCollection old)
        {
            var values = new ProcessParamCollection();
            foreach (DataGridViewRow row in grid.Rows)
            {
                string name = Convert.ToString(row.Cells[0].Value)?.Trim();
                if (row.IsNewRow || string.IsNullOrEmpty(name)) continue;
                string text = Convert.ToString(row.Cells[1].Value) ?? string.Empty;
                if (old.Contains(name) && ProcessParams.ConvertToString(old[name]) == text) values[name] = old[name];
                else values[name] = Parse(text);
            }
            return values;
        }

        private static object Parse(string text)
        {
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l)) return l;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return d;
            if (bool.TryParse(text, out var b)) return b;
            return text;
        }

        private void SaveProcess()
        {
            inputsGrid.EndEdit();
            outputsGrid.EndEdit();
            process.Params.Inputs = Collect(inputsGrid, process.Params.Inputs);
            process.Params.Outputs = Collect(outputsGrid, process.Params.Outputs);
            if (process is ScriptTool script) script.Script = scriptBox.Text;
            if (!process.Save(Path.GetDirectoryName(path)))
            {
                MessageBox.Show("保存失败," + process.Msg, "异常");
                return;
            }
            hasChanged = true;
            Close();
        }
    }
}
