/*
 * Drives the main window through its pages, menus and dialogs on a fresh application folder for
 * each test, then reopens it to check what was saved. Private fields and handlers are reached by
 * reflection through Get and Call, and controls are found by name or text through All, Find and
 * Press. Drive answers modal dialogs from a timer while the action that opened them blocks.
 * Dispose closes the form and resets the shared GlobalVar value and the environment variable that
 * tests change.
 */
using HalconDotNet;
using MyCommunicators;
using MyProcesses.Cameras;
using MyTool;
using MyVision.Forms;
using MyVision.Forms.Pages;
using MyVision.Forms.Pages.SettingPage;
using System.Drawing.Imaging;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace MyVision.Tests;

/// <summary>
/// The main window on a fresh application folder, driven through its pages and dialogs.
/// </summary>
public class VisionFormTests : IDisposable
{
    /// <summary>
    /// Instance members of any visibility, so private fields such as tabControl and handlers such
    /// as SettingEditPage_Paint can be reached.
    /// </summary>
    private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    private readonly string app = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
    private readonly string oldCameraDir = Environment.GetEnvironmentVariable("VISION_CAMERA_DIR");
    private VisionForm form;

    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own application folder.
    /// </summary>
    public VisionFormTests() => GlobalVar.strApplicationPath = app;

    public void Dispose()
    {
        Close();
        Environment.SetEnvironmentVariable("VISION_CAMERA_DIR", oldCameraDir);
        // Switching products in a test changes this static value; resetting it keeps later tests
        // on the default product.
        GlobalVar.strProductName = "默认产品";
        try { Directory.Delete(app, true); } catch { }
    }

    /// <summary>
    /// For example, Product("产品B") gives app + 所有产品\产品B\, ready for a flow folder name to be
    /// appended.
    /// </summary>
    private string Product(string name = "默认产品") => app + @"所有产品\" + name + @"\";

    private void Open()
    {
        form = new VisionForm();
        form.Show();
        Application.DoEvents();
    }

    private void Close()
    {
        form?.Close();
        form?.Dispose();
        form = null;
    }

    private void Restart()
    {
        Close();
        Open();
    }

    /// <summary>
    /// GetMethod looks up by name alone, so the name must not be overloaded on the runtime type, or
    /// reflection throws.
    /// </summary>
    private static object Call(object o, string name, params object[] args) => o.GetType().GetMethod(name, Any).Invoke(o, args);

    private static T Get<T>(object o, string name) => (T)o.GetType().GetField(name, Any).GetValue(o);

    private static T Find<T>(Control root, string name) => (T)(object)root.Controls.Find(name, true).Single();

    /// <summary>
    /// Yields every descendant in pre-order, each control before its children; root itself is left
    /// out.
    /// </summary>
    private static IEnumerable<Control> All(Control control) =>
        control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

    /// <summary>
    /// Only visible buttons count, so a hidden button with the same text is skipped, and the first
    /// match is clicked.
    /// </summary>
    private static void Press(Control root, string text) => All(root).OfType<Button>().First(b => b.Text == text && b.Visible).PerformClick();

    private TabControl Tabs => Get<TabControl>(form, "tabControl");

    private string[] TabTexts => Tabs.TabPages.Cast<TabPage>().Select(p => p.Text).ToArray();

    /// <summary>
    /// 流程设置 on the inner page named, its tiles and grid built as its Paint does.
    /// </summary>
    private SettingEditPage Settings(string inner = "pageProcesses")
    {
        Tabs.SelectedIndex = 1;
        var page = (SettingEditPage)((MyPage)Tabs.SelectedTab).UserControl;
        Get<TabControl>(page, "poisonTabControl1").SelectedTab = Get<TabPage>(page, inner);
        Call(page, "SettingEditPage_Paint", page, null);
        Application.DoEvents();
        return page;
    }

    private void Tile(string flow, string menu) =>
        All(Settings()).OfType<MyControls.UserItem>().Single(i => i.Name == flow).ContextMenuStrip.Items
            .Cast<ToolStripItem>().Single(i => i.Text == menu).PerformClick();

    private void Menu(string menu, string item)
    {
        var top = Get<ToolStripMenuItem>(form, menu);
        // The drop-down is shown first so that its items are live when clicked, and it is hidden
        // again afterwards.
        top.ShowDropDown();
        top.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == item).PerformClick();
        top.HideDropDown();
    }

    /// <summary>
    /// Runs open while a timer hands each new modal dialog to the next step, then closes it if
    /// the step left it open. Every step must meet its dialog.
    /// </summary>
    private static void Drive(Action open, params Action<Form>[] steps)
    {
        var queue = new Queue<Action<Form>>(steps);
        var met = new HashSet<Form>();
        Exception error = null;
        using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
        {
            timer.Tick += (s, e) =>
            {
                // The most recently opened visible modal form is taken as the dialog on top; met
                // keeps each dialog from being handled on more than one tick.
                var dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (dialog == null || !met.Add(dialog)) return;
                // A dialog with no step left gets a step that throws, so an unexpected window
                // fails the test.
                Action<Form> step = queue.Count > 0 ? queue.Dequeue() : f => throw new InvalidOperationException("意外的窗口 " + f.Text);
                // Posting the step through BeginInvoke lets Tick return first. A step may click a
                // button that opens its own dialog, and later ticks hand that dialog to the next
                // step.
                dialog.BeginInvoke(new Action(() =>
                {
                    try { step(dialog); }
                    catch (Exception ex) { error ??= ex; }
                    // Closing a dialog that the step left open ends its modal loop, so open can
                    // return.
                    if (!dialog.IsDisposed && dialog.Visible) dialog.Close();
                }));
            };
            timer.Start();
            open();
        }
        if (error != null) throw error;
        Assert.Empty(queue);
    }

    // Mono's MessageBox buttons are known by their text only.
    private static Action<Form> Answer(string button, string caption) => f =>
    {
        Assert.Equal(caption, f.Text);
        Press(f, button);
    };

    private static Action<Form> Rename(string name) => f =>
    {
        f.Controls.OfType<TextBox>().Single().Text = name;
        Press(f, "确定");
    };

    private static Action<Form> Pick(string output) => f =>
    {
        var tree = All(f).OfType<TreeView>().Single();
        tree.SelectedNode = Nodes(tree.Nodes).First(n => n.Text == output);
        Press(f, "确定");
    };

    private static IEnumerable<TreeNode> Nodes(TreeNodeCollection nodes) =>
        nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Nodes(n.Nodes)));

    [Fact]
    public void Opens_OnTheCurrentProduct_ADamagedFlowGetsNoTabAndIsNotSavedOver()
    {
        // 流程1 is an empty flow folder, while 流程2 holds a default.nds whose content is not a flow.
        Directory.CreateDirectory(Product() + "流程1");
        Directory.CreateDirectory(Product() + "流程2");
        File.WriteAllText(Product() + @"流程2\default.nds", "损坏");
        Open();

        Assert.Contains("默认产品", form.Text);
        Assert.Equal(new[] { "主界面", "流程设置", "流程1" }, TabTexts);
        Assert.Contains(Get<ListBox>(form, "lstLog").Items.Cast<Tuple<string, LogInfoType>>(), l => l.Item1.Contains("流程[流程2]加载失败,原因是文件损坏"));

        // Saving after a failed load must leave the damaged file's content as it was.
        Get<ToolStripMenuItem>(form, "menuSave").PerformClick();
        Assert.Equal("损坏", File.ReadAllText(Product() + @"流程2\default.nds"));
    }

    [Fact]
    public void Flows_AreAddedRenamedAndDeleted_WithTabAndFolder_ADuplicateNameIsRefused()
    {
        Open();
        // The second 新建流程 rebuilds the tiles, so the first tile object is disposed; new flows are
        // numbered from 流程0.
        Press(Settings(), "新建流程");
        var tile = All(Settings()).OfType<MyControls.UserItem>().Single();
        Press(Settings(), "新建流程");
        Assert.True(tile.IsDisposed);
        Assert.Equal(new[] { "主界面", "流程设置", "流程0", "流程1" }, TabTexts);
        Assert.True(File.Exists(Product() + @"流程1\default.nds"));

        Drive(() => Tile("流程0", "重命名"), Rename("检测"));
        Assert.Equal(new[] { "主界面", "流程设置", "检测", "流程1" }, TabTexts);
        Assert.Equal("检测", GlobalVar.dicProcesses["检测"].Name);
        Assert.True(File.Exists(Product() + @"检测\default.nds"));
        Assert.False(Directory.Exists(Product() + "流程0"));

        // Renaming 流程1 to the taken name 检测 brings up an 异常 message, and both flows keep their
        // names.
        Drive(() => Tile("流程1", "重命名"), Rename("检测"), Answer("OK", "异常"));
        Assert.Equal(new[] { "检测", "流程1" }, GlobalVar.dicProcesses.Keys.OrderBy(k => k));

        // Removal asks for 删除确认 and, on Yes, drops both the tab and the folder.
        Drive(() => { Tile("检测", "移除"); Application.DoEvents(); }, Answer("Yes", "删除确认"));
        Assert.Equal(new[] { "主界面", "流程设置", "流程1" }, TabTexts);
        Assert.False(Directory.Exists(Product() + "检测"));
    }

    /// <summary>
    /// 流程1 with a script step, and two rows added to its trigger table.
    /// </summary>
    private SettingEditPage TwoTriggerRows(out DataGridView grid)
    {
        Directory.CreateDirectory(Product() + "流程1");
        Open();
        // A script node makes 脚本1.Outputs.Result available in the output picker.
        GlobalVar.dicProcesses["流程1"].nodesControl.AddNode("脚本", new Point(10, 10));
        var page = Settings();
        Press(page, "添加");
        Press(page, "添加");
        grid = Get<DataGridView>(page, "dataGridView");
        return page;
    }

    [Fact]
    public void TriggerTable_RowsAreAddedEditedLinkedDeletedAndSaved_AndBackAfterRestart()
    {
        var page = TwoTriggerRows(out var grid);
        Assert.Equal(2, grid.Rows.Count);
        foreach (var edit in new[] { ("TriggerString", "T1"), ("RetestTimes", "2") })
        {
            grid.CurrentCell = grid.Rows[0].Cells[edit.Item1];
            grid.BeginEdit(true);
            grid.EditingControl.Text = edit.Item2;
            grid.EndEdit();
        }
        // A content click on column 9 of row 0 opens the output picker, and the assertion below
        // finds the chosen output in ConnectResult.
        Drive(() => Call(grid, "OnCellContentClick", new DataGridViewCellEventArgs(9, 0)), Pick("脚本1.Outputs.Result"));
        Call(page, "SettingEditPage_Paint", page, null);
        Assert.Equal(new object[] { "T1", "2", "脚本1.Outputs.Result" }, new[] { "TriggerString", "RetestTimes", "ConnectResult" }.Select(c => grid.Rows[0].Cells[c].Value));

        // A repaint amid an edit keeps it.
        grid.CurrentCell = grid.Rows[1].Cells["TriggerString"];
        grid.BeginEdit(true);
        grid.EditingControl.Text = "T2";
        // The text is typed but not committed with EndEdit before the repaint.
        Call(page, "SettingEditPage_Paint", page, null);
        Assert.Equal("T2", grid.Rows[1].Cells["TriggerString"].Value);

        // The Delete key as on Windows: Mono's grid never raises UserDeletingRow.
        var deleting = new DataGridViewRowCancelEventArgs(grid.Rows[1]);
        Drive(() => Call(grid, "OnUserDeletingRow", deleting), Answer("Yes", "删除确认"));
        // Cancel stays false once 删除确认 is answered Yes; the row is then removed by hand, as the
        // grid would do.
        Assert.False(deleting.Cancel);
        grid.Rows.RemoveAt(1);
        Press(page, "保存");

        // After a restart only the first row is loaded, with its text, retest count and linked
        // output.
        Restart();
        var row = GlobalVar.dicProcessSetting.Single().Value;
        Assert.Equal(new[] { "流程1", "T1", "2", "脚本1.Outputs.Result" }, new[] { row["流程名"], row["触发字符"], row["重测次数"], row["关联结果"] });
    }

    [Fact]
    public void TriggerTable_AfterARowIsDeleted_LinkAndAddReachTheRightRows()
    {
        var page = TwoTriggerRows(out var grid);
        var deleting = new DataGridViewRowCancelEventArgs(grid.Rows[0]);
        Drive(() => Call(grid, "OnUserDeletingRow", deleting), Answer("Yes", "删除确认"));
        // Row 0 is gone, so the former second row is now at index 0.
        grid.Rows.RemoveAt(0);

        Drive(() => Call(grid, "OnCellContentClick", new DataGridViewCellEventArgs(9, 0)), Pick("脚本1.Outputs.Result"));
        Press(page, "添加");
        Call(page, "SettingEditPage_Paint", page, null);
        // The link lands on the remaining row, and the newly added row starts as 未关联.
        Assert.Equal(new object[] { "脚本1.Outputs.Result", "未关联" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["ConnectResult"].Value));
    }

    [Fact]
    public void Layouts_AreAddedRenamedAndDeleted_AndTheMainPageShowsTheirImagesSideBySide()
    {
        string cameraDir = app + "cameras";
        // One 200×100 red PNG sits in 相机1's folder, and VISION_CAMERA_DIR points the program at
        // this folder.
        Directory.CreateDirectory(cameraDir + "/相机1");
        using (var bitmap = new Bitmap(200, 100))
        {
            using (var g = Graphics.FromImage(bitmap)) g.Clear(Color.Red);
            bitmap.Save(cameraDir + "/相机1/a.png", ImageFormat.Png);
        }
        Environment.SetEnvironmentVariable("VISION_CAMERA_DIR", cameraDir);
        Directory.CreateDirectory(Product() + "流程1");
        Open();
        var bll = GlobalVar.dicProcesses["流程1"];
        // Each AddNode returns the node whose Text serves as its step name; for example, nodes[1]
        // is the camera step.
        var nodes = new[] { "开始", "相机取图", "结束" }.Select((kind, i) => bll.nodesControl.AddNode(kind, new Point(10, 10 + 70 * i)).Text).ToArray();
        bll.nodesControl.Connect(nodes[0], "0", nodes[1]);
        bll.nodesControl.Connect(nodes[1], "0", nodes[2]);
        ((CameraConfig)bll.GetSteps()[nodes[1]]).strCameraName = "相机1";
        Assert.True(bll.Run(), bll.Msg);

        var page = Settings("pageLayout");
        for (int i = 0; i < 3; i++) Press(page, "添加");
        var rows = All(page).OfType<LayoutSettingControl>().ToList();
        // Hovering again reuses the row's one tip.
        var record = Find<TextBox>(rows[0], "txtRecord");
        Call(record, "OnMouseHover", EventArgs.Empty);
        Call(record, "OnMouseHover", EventArgs.Empty);
        Assert.Single(Get<System.ComponentModel.IContainer>(rows[0], "components").Components);
        var name = Find<CheckBox>(rows[0], "lblName");
        name.Checked = true;
        // A right click on the checked name opens the rename dialog.
        Drive(() => Call(name, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0)), Rename("左"));
        name.Checked = false;
        Find<CheckBox>(rows[1], "lblName").Checked = true;
        // Of the three added rows, the first is renamed 左 and the second is deleted, leaving 左 and
        // 布局3.
        Press(page, "删除");
        Assert.Equal(new[] { "左", "布局3" }, GlobalVar.dicLayout.OrderBy(l => l.Key).Select(l => l.Value.Title));
        foreach (var row in All(page).OfType<LayoutSettingControl>())
        {
            Find<ComboBox>(row, "cmbProcess").SelectedItem = "流程1";
            var input = Find<ComboBox>(row, "cmbInputImage");
            // The box is entered first, as a user would, before the camera step is selected.
            Call(input, "OnEnter", EventArgs.Empty);
            input.SelectedItem = nodes[1];
        }
        Press(page, "保存");
        Assert.Contains("布局3", File.ReadAllText(LayoutPage.FilePath));

        Tabs.SelectedIndex = 0;
        Application.DoEvents();
        var main = (AllProcessesPage)Tabs.SelectedTab;
        var shown = new[] { "左", "布局3" }.Select(t => main.dicProcessControls[t]).ToList();
        // Two layouts split the panel: each takes half its width, and the second starts where the
        // first ends.
        Assert.Equal(main.controlsPanel.Width / 2, shown[0].Width);
        Assert.Equal(new[] { 0, shown[0].Width }, shown.Select(c => c.Left));
        foreach (var control in shown)
        {
            // Each window's content is dumped to a BMP, and its centre pixel must be the camera
            // image's red.
            HOperatorSet.DumpWindowImage(out HObject image, All(control).OfType<HWindowControl>().Single().HalconWindow);
            HOperatorSet.WriteImage(image, "bmp", 0, app + "shown.bmp");
            // Disposing the Bitmap releases the file, so the next window's dump can be written
            // over it.
            using (var bitmap = new Bitmap(app + "shown.bmp"))
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(bitmap.Width / 2, bitmap.Height / 2).ToArgb());
        }

        // Once the flow is gone, so are its pictures.
        GlobalVar.dicProcesses.TryRemove("流程1", out _);
        // Rebuilding without 流程1 must remove and dispose every control shown for it.
        main.InitVisionUI();
        Assert.Empty(main.dicProcessControls);
        Assert.All(shown, c => Assert.True(c.IsDisposed));
    }

    [Fact]
    public void CsvAndRunSettings_AreSavedAndBackAfterRestart()
    {
        Directory.CreateDirectory(Product() + "流程1");
        Open();
        GlobalVar.dicProcesses["流程1"].nodesControl.AddNode("脚本", new Point(10, 10));
        var page = Settings("pageCsv");
        // The only visible combo box on the CSV page lists the flows, and OnEnter is called before
        // selecting, as focus would.
        var flows = All(page).OfType<ComboBox>().Single(c => c.Visible);
        Call(flows, "OnEnter", EventArgs.Empty);
        flows.SelectedItem = "流程1";
        // 添加 opens the output picker, and the picked output becomes an extra CSV column for 流程1.
        Drive(() => Press(page, "添加"), Pick("脚本1.Outputs.Result"));
        Press(page, "保存");
        // Switches the same page to its run-settings tab, where the only visible text box holds
        // the CSV path.
        Settings("pageSetting");
        All(page).OfType<TextBox>().Single(t => t.Visible).Text = app + "表格";
        Press(page, "保存");

        // Cleared so that the value after the restart must come from the saved file.
        GlobalVar.strCsvPath = string.Empty;
        Restart();
        Assert.Equal(new[] { "脚本1.Outputs.Result" }, GlobalVar.dicCsvSetting["流程1"].Others);
        Assert.Equal(app + "表格", GlobalVar.strCsvPath);
    }

    [Fact]
    public void MenuSave_WritesTheRunSettingsThePageShows_OrThoseLoadedWhenNeverShown()
    {
        Open();
        // Saved before the settings page was ever shown, so the loaded default, app + CSV, must be
        // written back.
        Get<ToolStripMenuItem>(form, "menuSave").PerformClick();
        Restart();
        Assert.Equal(app + "CSV", GlobalVar.strCsvPath);

        All(Settings("pageSetting")).OfType<TextBox>().Single(t => t.Visible).Text = app + "表格";
        Get<ToolStripMenuItem>(form, "menuSave").PerformClick();
        GlobalVar.strCsvPath = string.Empty;
        Restart();
        Assert.Equal(app + "表格", GlobalVar.strCsvPath);
    }

    [Fact]
    public void NewCommunicator_IsKeptConnectedAndSaved_AndItsMenuItemOpensItsWindow()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Open();
        // The assertions below find the new communicator under the name TCP服务器.
        Drive(() => Menu("menuCommunicators", "新建"), f =>
        {
            All(f).OfType<RadioButton>().Single(r => r.Text == "TCP服务器").Checked = true;
            Find<TextBox>(f, "uiIPTextBox").Text = "127.0.0.1";
            Find<TextBox>(f, "uiTextBoxPort").Text = port.ToString();
            Press(f, "测试");
            Press(f, "创建");
        });
        Assert.IsType<TCPServer>(GlobalVar.dicCommunicators["TCP服务器"]);
        // The port is written as a quoted string in the communicators file.
        Assert.Contains("\"" + port + "\"", File.ReadAllText(VisionForm.CommunicatorsPath));

        Restart();
        using (var client = new TcpClient())
            client.Connect(IPAddress.Loopback, port);
        Menu("menuCommunicators", "TCP服务器");
        // The menu item named after the communicator opens its window without a modal loop, so the
        // window is read from OpenForms directly.
        var window = Application.OpenForms.OfType<CommunicatorForm>().Single();
        Assert.Equal("TCP服务器", window.Text);
        window.Close();
    }

    [Fact]
    public void Products_AreCopiedUnderANewNameOnly_SwitchedTo_AndDeletedButNeverTheLast()
    {
        Directory.CreateDirectory(Product() + "流程1");
        Open();
        Drive(() => Menu("menuProducts", "新建产品"), f =>
        {
            var create = All(f).OfType<Button>().Single(b => b.Text == "创建");
            // An empty name and an existing product name each fail 测试 with an 异常 message and keep
            // 创建 disabled.
            All(f).OfType<TextBox>().Single().Text = "";
            Press(f, "测试");
            Assert.False(create.Enabled);
            All(f).OfType<TextBox>().Single().Text = "默认产品";
            Press(f, "测试");
            Assert.False(create.Enabled);
            All(f).OfType<TextBox>().Single().Text = "产品B";
            Press(f, "测试");
            // The last, empty step only closes the one further dialog that this sequence opens.
            create.PerformClick();
        }, Answer("OK", "异常"), Answer("OK", "异常"), f => { });
        Assert.True(File.Exists(Product("产品B") + @"流程1\default.nds"));
        Tool.ReadStringConfig("产品列表", out string products);
        // The copy carries 流程1 over and appends 产品B to the product list.
        Assert.Equal("默认产品,产品B", products);

        // The product in use is not deleted.
        Drive(() => Menu("menuProducts", "新建产品"), f =>
        {
            var box = All(f).OfType<ComboBox>().Single();
            Call(box, "OnEnter", EventArgs.Empty);
            box.SelectedItem = "默认产品";
            Press(f, "删除");
        }, Answer("OK", "异常"));
        Tool.ReadStringConfig("产品列表", out products);
        Assert.Equal("默认产品,产品B", products);
        Assert.True(Directory.Exists(Product()));

        Directory.CreateDirectory(Product("产品B") + "流程2");
        Menu("menuProducts", "产品B");
        Assert.Contains("产品B", form.Text);
        Assert.Equal(new[] { "主界面", "流程设置", "流程1", "流程2" }, TabTexts);

        // Once 产品B is in use, 默认产品 is deleted with no dialog. Deleting 产品B, the last product, is
        // refused and likewise opens no dialog, since an unexpected one would fail Drive.
        foreach (var product in new[] { "默认产品", "产品B" })
            Drive(() => Menu("menuProducts", "新建产品"), f =>
            {
                var box = All(f).OfType<ComboBox>().Single();
                Call(box, "OnEnter", EventArgs.Empty);
                box.SelectedItem = product;
                Press(f, "删除");
            });
        Tool.ReadStringConfig("产品列表", out products);
        Assert.Equal("产品B", products);
        Assert.False(Directory.Exists(Product()));
        Assert.True(Directory.Exists(Product("产品B")));
    }
}
