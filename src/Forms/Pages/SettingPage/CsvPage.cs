/*
 * Edits which flow outputs become extra CSV columns for each flow, and reads and writes them as a
 * JSON list. The settings live in the shared GlobalVar.dicCsvSetting. LoadCsvSettings fills it
 * from the product file, the page edits the entry of the flow picked in the combo box, and the
 * static Save writes it back. This lets the main window load and save without the page existing.
 */
using Newtonsoft.Json;
using System.Text;

namespace MyVision.Forms.Pages.SettingPage
{
    /// <summary>
    /// The CSV columns of each flow (流程表格.json in the product folder): choose the flow, then 添加
    /// picks an output with ProcessOutputsSelectForm, 删除 removes the selected one, 保存 writes the
    /// file.
    /// </summary>
    public class CsvPage : UserControl
    {
        private readonly ComboBox cmbProcess = new ComboBox();
        private readonly ListBox lstOutputs = new ListBox();

        public static string FilePath => GlobalVar.allProcessPath + "流程表格.json";

        public CsvPage()
        {
            var top = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 36 };
            top.Controls.Add(new Label { Text = "流程", AutoSize = true, Margin = new Padding(3, 9, 3, 3) });
            cmbProcess.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbProcess.Width = 200;
            // On Enter: Mono opens no list that was empty when it started to drop down.
            cmbProcess.Enter += (s, e) => FillProcesses();
            cmbProcess.SelectedIndexChanged += (s, e) => ShowOutputs();
            top.Controls.Add(cmbProcess);

            lstOutputs.Dock = DockStyle.Fill;

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 44, FlowDirection = FlowDirection.RightToLeft };
            var btnSave = new Button { Name = "btnSave", Text = "保存", Size = new Size(100, 34) };
            var btnDelete = new Button { Name = "btnDelete", Text = "删除", Size = new Size(100, 34) };
            var btnAdd = new Button { Name = "btnAdd", Text = "添加", Size = new Size(100, 34) };
            btnAdd.Click += (s, e) => AddOutput();
            btnDelete.Click += (s, e) =>
            {
                // ShowOutputs lists Others in its own order, so the list index is the index to
                // remove. With nothing selected the index is -1 and nothing happens.
                if (Current() is CsvSetting csv && lstOutputs.SelectedIndex >= 0)
                {
                    csv.Others.RemoveAt(lstOutputs.SelectedIndex);
                    ShowOutputs();
                }
            };
            btnSave.Click += (s, e) =>
            {
                if (!Save()) MessageBox.Show("保存失败!", "异常");
            };
            buttons.Controls.AddRange(new Control[] { btnSave, btnDelete, btnAdd });

            Controls.Add(lstOutputs);
            Controls.Add(top);
            Controls.Add(buttons);
            // Filled once here; the Enter handler refills it so that flows added or renamed later
            // appear.
            FillProcesses();
        }

        /// <summary>
        /// Reads the current product's CSV settings into GlobalVar.dicCsvSetting.
        /// </summary>
        public static void LoadCsvSettings()
        {
            // Cleared first so a product without this file starts with no columns rather than the
            // previous product's. A file holding JSON null gives an empty list, and two entries
            // with the same ProcessName leave the later one.
            GlobalVar.dicCsvSetting.Clear();
            if (!File.Exists(FilePath)) return;
            var list = JsonConvert.DeserializeObject<List<CsvSetting>>(File.ReadAllText(FilePath, Encoding.UTF8)) ?? new List<CsvSetting>();
            foreach (var csv in list)
                GlobalVar.dicCsvSetting[csv.ProcessName] = csv;
        }

        private void FillProcesses()
        {
            // Clearing the items loses the selection, so it is put back when that flow still
            // exists; otherwise nothing is selected.
            var selected = cmbProcess.SelectedItem;
            cmbProcess.Items.Clear();
            cmbProcess.Items.AddRange(GlobalVar.dicProcesses.Keys.OrderBy(k => k, new MyControls.NaturalStringComparer()).ToArray());
            if (selected != null && cmbProcess.Items.Contains(selected)) cmbProcess.SelectedItem = selected;
        }

        /// <summary>
        /// The chosen flow's setting, created when it has none.
        /// </summary>
        private CsvSetting Current()
        {
            // Null when no flow is chosen, and every caller checks for that.
            if (cmbProcess.SelectedItem is not string name) return null;
            // Merely choosing a flow adds an empty setting to the shared dictionary. Save leaves
            // out settings without columns, so these are never written.
            return GlobalVar.dicCsvSetting.GetOrAdd(name, n => new CsvSetting { ProcessName = n });
        }

        private void ShowOutputs()
        {
            lstOutputs.Items.Clear();
            if (Current() is CsvSetting csv)
                lstOutputs.Items.AddRange(csv.Others.ToArray());
        }

        private void AddOutput()
        {
            // A setting read from the file may name a flow that is not loaded. Such a flow has no
            // outputs to offer, so nothing is added.
            if (Current() is not CsvSetting csv || !GlobalVar.dicProcesses.ContainsKey(csv.ProcessName)) return;
            var bll = GlobalVar.dicProcesses[csv.ProcessName];
            var form = new ProcessOutputsSelectForm(bll.dicInputsMapping, bll.dicOutputsMapping, "");
            form.ShowDialog();
            // An empty or null SelectedOutput adds nothing; a chosen output becomes the last
            // column.
            if (string.IsNullOrEmpty(form.SelectedOutput)) return;
            csv.Others.Add(form.SelectedOutput);
            ShowOutputs();
        }

        public static bool Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                // Only flows with at least one column are written, sorted by ProcessName.
                var list = GlobalVar.dicCsvSetting.Values.Where(c => c.Others.Count > 0).OrderBy(c => c.ProcessName).ToList();
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(list, Formatting.Indented), Encoding.UTF8);
                return true;
            }
            catch
            {
                // Any exception, such as an unwritable folder, gives false; the 保存 button then
                // shows 保存失败! and SaveAll logs a failure.
                return false;
            }
        }
    }
}
