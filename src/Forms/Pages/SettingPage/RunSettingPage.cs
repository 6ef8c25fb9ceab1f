using Newtonsoft.Json;
using System.Text;

namespace MyVision.Forms.Pages.SettingPage
{
    /// <summary>
    /// The product's run settings (运行设置.json in the product folder): the folder of the CSV files.
    /// </summary>
    public class RunSettingPage : UserControl
    {
        private readonly TextBox txtCsvPath = new TextBox();
        private string loadedPath;
        private DateTime loadedTime;

        public static string DefaultPath => GlobalVar.allProcessPath + "运行设置.json";

        public RunSettingPage()
        {
            var label = new Label { Text = "CSV保存路径", Location = new Point(20, 24), AutoSize = true };
            txtCsvPath.Location = new Point(120, 20);
            txtCsvPath.Width = 420;
            txtCsvPath.MouseDoubleClick += (s, e) =>
            {
                using (var dialog = new FolderBrowserDialog { Description = "请选择文件夹", ShowNewFolderButton = true })
                    if (dialog.ShowDialog() == DialogResult.OK && !string.IsNullOrWhiteSpace(dialog.SelectedPath))
                        txtCsvPath.Text = dialog.SelectedPath;
            };
            var btnSave = new Button { Name = "btnSave", Text = "保存", Location = new Point(560, 18), Size = new Size(100, 30) };
            btnSave.Click += (s, e) =>
            {
                if (!Save()) MessageBox.Show("保存失败!", "异常");
            };
            Controls.AddRange(new Control[] { label, txtCsvPath, btnSave });
        }

        /// <summary>
        /// Reads the run settings into GlobalVar; a missing file gives the CSV folder beside the
        /// program.
        /// </summary>
        public static void LoadRunSetting(string path)
        {
            var setting = File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path, Encoding.UTF8))
                : null;
            GlobalVar.strCsvPath = setting != null && setting.TryGetValue("CSV保存路径", out var csv) ? csv : GlobalVar.strApplicationPath + "CSV";
        }

        /// <summary>
        /// An empty path is the current product's file. Reloads only when the product or the file
        /// changed, so a repaint keeps what is being typed.
        /// </summary>
        public void LoadFromJson(string path)
        {
            if (string.IsNullOrEmpty(path)) path = DefaultPath;
            var time = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
            if (path == loadedPath && time == loadedTime) return;
            try
            {
                LoadRunSetting(path);
            }
            catch
            {
                // A damaged file keeps the settings in use.
            }
            loadedPath = path;
            loadedTime = time;
            txtCsvPath.Text = GlobalVar.strCsvPath;
        }

        public bool Save()
        {
            try
            {
                GlobalVar.strCsvPath = txtCsvPath.Text.Trim();
                Directory.CreateDirectory(Path.GetDirectoryName(DefaultPath));
                var setting = new Dictionary<string, string> { { "CSV保存路径", GlobalVar.strCsvPath } };
                File.WriteAllText(DefaultPath, JsonConvert.SerializeObject(setting, Formatting.Indented), Encoding.UTF8);
                loadedPath = DefaultPath;
                loadedTime = File.GetLastWriteTimeUtc(DefaultPath);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
