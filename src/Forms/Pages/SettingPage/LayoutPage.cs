/*
 * Edits the pictures of 主界面 as rows and keeps GlobalVar.dicLayout in step with them. LoadLayouts
 * fills the dictionary from the product file with keys 0..n-1 in file order, and the page builds
 * one row per entry. Adding and deleting rows updates the dictionary so its keys stay contiguous
 * and follow row order. The static Save writes the values back in key order. The rows dictionary
 * ties each row control to its Layout so that deletion can rebuild the keys.
 */
using Newtonsoft.Json;
using System.Text;

namespace MyVision.Forms.Pages.SettingPage
{
    /// <summary>
    /// The layouts of 主界面 (流程布局.json in the product folder), one LayoutSettingControl row each:
    /// 添加 adds a row, 删除 removes the checked rows, 保存 writes the file.
    /// </summary>
    public class LayoutPage : UserControl
    {
        private readonly FlowLayoutPanel rowsPanel = new FlowLayoutPanel();
        private readonly Dictionary<LayoutSettingControl, Layout> rows = new Dictionary<LayoutSettingControl, Layout>();

        public static string FilePath => GlobalVar.allProcessPath + "流程布局.json";

        public LayoutPage()
        {
            // Six header columns: a fixed 150-pixel 名称 column, then five percentage columns (four
            // of 14.28 and one of 42.87 for 记录图像) that together make 100.
            var header = new TableLayoutPanel { Dock = DockStyle.Top, Height = 24, ColumnCount = 6, Padding = new Padding(3, 0, 28, 0) };
            header.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 150F));
            foreach (var percent in new[] { 14.28F, 14.28F, 42.87F, 14.28F, 14.28F })
                header.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, percent));
            string[] titles = { "名称", "流程", "输入图像", "记录图像", "保存路径", "保存名称" };
            for (int i = 0; i < titles.Length; i++)
                header.Controls.Add(new Label { Text = titles[i], AutoSize = true }, i, 0);

            rowsPanel.Dock = DockStyle.Fill;
            rowsPanel.FlowDirection = FlowDirection.TopDown;
            rowsPanel.WrapContents = false;
            rowsPanel.AutoScroll = true;
            // A top-down panel without wrapping does not stretch its children, so each row is set
            // to RowWidth whenever the panel resizes.
            rowsPanel.Resize += (s, e) =>
            {
                foreach (Control row in rowsPanel.Controls) row.Width = RowWidth;
            };

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 44, FlowDirection = FlowDirection.RightToLeft };
            var btnSave = new Button { Name = "btnSave", Text = "保存", Size = new Size(100, 34) };
            var btnDelete = new Button { Name = "btnDelete", Text = "删除", Size = new Size(100, 34) };
            var btnAdd = new Button { Name = "btnAdd", Text = "添加", Size = new Size(100, 34) };
            btnAdd.Click += (s, e) => AddLayout();
            btnDelete.Click += (s, e) => DeleteSelected();
            btnSave.Click += (s, e) =>
            {
                if (!Save()) MessageBox.Show("保存失败!", "异常");
            };
            buttons.Controls.AddRange(new Control[] { btnSave, btnDelete, btnAdd });

            Controls.Add(rowsPanel);
            Controls.Add(header);
            Controls.Add(buttons);

            // Rows appear in key order, which is file order after LoadLayouts.
            foreach (var layout in GlobalVar.dicLayout.OrderBy(l => l.Key))
                AddRow(layout.Value);
        }

        /// <summary>
        /// Client width less 25 pixels, but never below 400: a 1000-pixel panel gives 975, a
        /// 300-pixel one gives 400.
        /// </summary>
        private int RowWidth => Math.Max(rowsPanel.ClientSize.Width - 25, 400);

        /// <summary>
        /// Reads the current product's layouts into GlobalVar.dicLayout, keyed 0..n-1.
        /// </summary>
        public static void LoadLayouts()
        {
            GlobalVar.dicLayout.Clear();
            if (!File.Exists(FilePath)) return;
            var layouts = JsonConvert.DeserializeObject<List<Layout>>(File.ReadAllText(FilePath, Encoding.UTF8)) ?? new List<Layout>();
            for (int i = 0; i < layouts.Count; i++)
                GlobalVar.dicLayout.TryAdd(i, layouts[i]);
        }

        private void AddRow(Layout layout)
        {
            var row = new LayoutSettingControl(layout) { Width = RowWidth };
            // The row is registered before it is shown, because DeleteSelected looks up each
            // remaining row's Layout here.
            rows.Add(row, layout);
            rowsPanel.Controls.Add(row);
        }

        /// <summary>
        /// A new layout titled "布局&lt;n&gt;" with the first n not in use.
        /// </summary>
        private void AddLayout()
        {
            int n = 1;
            while (GlobalVar.dicLayout.Values.Any(l => l.Title == "布局" + n)) n++;
            var layout = new Layout { Title = "布局" + n };
            // Count is the next free key because keys stay 0..n-1; with 3 layouts the new one gets
            // key 3.
            GlobalVar.dicLayout.TryAdd(GlobalVar.dicLayout.Count, layout);
            AddRow(layout);
        }

        /// <summary>
        /// The remaining layouts are numbered again 0..n-1 in row order.
        /// </summary>
        private void DeleteSelected()
        {
            // Copied with ToList so removing rows does not change the collection being enumerated;
            // each removed row is also disposed.
            foreach (var row in rows.Keys.Where(r => r.IsSelected).ToList())
            {
                rows.Remove(row);
                rowsPanel.Controls.Remove(row);
                row.Dispose();
            }
            // The dictionary is rebuilt from the panel's control order. With rows at keys 0, 1 and
            // 2 and row 1 deleted, the remaining ones become 0 and 1.
            GlobalVar.dicLayout.Clear();
            int i = 0;
            // Every control in rowsPanel came through AddRow, so the cast and the rows lookup
            // hold.
            foreach (LayoutSettingControl row in rowsPanel.Controls)
                GlobalVar.dicLayout.TryAdd(i++, rows[row]);
        }

        public static bool Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                // Written in key order, so reloading yields the same keys and row order.
                var layouts = GlobalVar.dicLayout.OrderBy(l => l.Key).Select(l => l.Value).ToList();
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(layouts, Formatting.Indented), Encoding.UTF8);
                return true;
            }
            catch
            {
                // Any exception returns false; the 保存 button then shows 保存失败! and SaveAll logs a
                // failure.
                return false;
            }
        }
    }
}
