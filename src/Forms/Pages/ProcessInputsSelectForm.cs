using MyProcesses;

namespace MyVision.Forms.Pages
{
    /// <summary>
    /// A row per input of the step in dicInputsMapping; its source is chosen among 无, the global
    /// variables and the other steps' inputs and outputs. 确定 writes the choices back into
    /// dicInputsMapping (无 as ""); the caller saves and recompiles the mappings.
    /// </summary>
    public class ProcessInputsSelectForm : Form
    {
        private const string None = "无";
        private readonly string processName;
        private readonly ProcessRunBll processRunBll;
        private readonly DataGridView grid;

        public ProcessInputsSelectForm(string processName, ProcessRunBll processRunBll)
        {
            this.processName = processName;
            this.processRunBll = processRunBll;
            Text = processName;
            Size = new Size(800, 500);
            StartPosition = FormStartPosition.CenterParent;

            var sources = new List<string> { None };
            sources.AddRange(IProcess.dicGlobalVars.Keys);
            foreach (var step in processRunBll.dicOutputsMapping)
            {
                if (step.Key == processName) continue;
                if (processRunBll.dicInputsMapping.TryGetValue(step.Key, out var inputs))
                    sources.AddRange(inputs.Select(i => i.Item1));
                sources.AddRange(step.Value);
            }
            processRunBll.dicInputsMapping.TryGetValue(processName, out var mappings);
            mappings ??= new List<Tuple<string, string>>();
            // A source that is no longer offered (e.g. its step was removed) stays selectable, so
            // the row still shows it.
            sources.AddRange(mappings.Select(m => m.Item2).Where(s => !string.IsNullOrEmpty(s)));

            grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "输入", HeaderText = "输入", ReadOnly = true });
            var sourceColumn = new DataGridViewComboBoxColumn { Name = "来源", HeaderText = "来源" };
            sourceColumn.Items.AddRange(sources.Distinct().ToArray());
            grid.Columns.Add(sourceColumn);
            foreach (var mapping in mappings)
                grid.Rows.Add(mapping.Item1, string.IsNullOrEmpty(mapping.Item2) ? None : mapping.Item2);

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 44, FlowDirection = FlowDirection.RightToLeft };
            var cancel = new Button { Text = "取消", Size = new Size(100, 34) };
            cancel.Click += (s, e) => Close();
            var ok = new Button { Text = "确定", Size = new Size(100, 34) };
            ok.Click += (s, e) => Apply();
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);

            Controls.Add(grid);
            Controls.Add(buttons);
        }

        /// <summary>
        /// The tuples are immutable, so each chosen source replaces its list item.
        /// </summary>
        private void Apply()
        {
            grid.EndEdit();
            if (processRunBll.dicInputsMapping.TryGetValue(processName, out var mappings))
            {
                foreach (DataGridViewRow row in grid.Rows)
                {
                    string input = Convert.ToString(row.Cells[0].Value);
                    string source = Convert.ToString(row.Cells[1].Value);
                    int index = mappings.FindIndex(m => m.Item1 == input);
                    if (index >= 0) mappings[index] = Tuple.Create(input, source == None ? string.Empty : source ?? string.Empty);
                }
            }
            Close();
        }
    }
}
