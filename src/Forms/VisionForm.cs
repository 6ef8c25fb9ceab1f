/*
 * Hosts the running product: loads its communicators, cameras, settings and flows into the shared
 * GlobalVar dictionaries, builds the tabs, and tears it all down on close or product switch. Flow
 * tabs are not added directly. Putting a ProcessRunBll into GlobalVar.dicProcesses reaches
 * DicProcesses_DictionaryChanged, which loads the flow and adds, removes or renames its tab on the
 * UI thread. Communicator messages and camera triggers go to the trigger table, and LogInfo may be
 * called from any thread. SaveAll writes every loaded flow and every settings file, trying each
 * one even when another fails.
 */
using MyCameras;
using MyCommunicators;
using MyControls;
using MyTool;
using MyVision.Forms.Pages;
using MyVision.Forms.Pages.SettingPage;
using Newtonsoft.Json;
using ReaLTaiizor.Forms;
using System.Collections.Concurrent;
using System.Text;

namespace MyVision.Forms
{
    /// <summary>
    /// The main window. It loads the current product (communicators, cameras, flows, layouts, the
    /// trigger table, CSV and run settings) and shows 主界面, 流程设置 and a page per flow; the flow
    /// tabs follow GlobalVar.dicProcesses. Every page's LogInfo goes to the log list and the log file.
    /// </summary>
    public partial class VisionForm : MaterialForm
    {
        private readonly MenuStrip menuStrip = new MenuStrip();
        private readonly ToolStripMenuItem menuCommunicators = new ToolStripMenuItem("通讯");
        private readonly ToolStripMenuItem menuProducts = new ToolStripMenuItem("产品");
        private readonly ToolStripMenuItem menuSave = new ToolStripMenuItem("保存");
        private readonly TabControl tabControl = new TabControl();
        private readonly ListBox lstLog = new ListBox();
        /// <summary>
        /// Invalidated by AfterRun after each triggered run, so 主界面 redraws the latest images.
        /// </summary>
        private AllProcessesPage allProcessesPage;
        /// <summary>
        /// Kept so that SaveAll can save its run settings.
        /// </summary>
        private SettingEditPage settingEditPage;

        public static string CommunicatorsPath => GlobalVar.allProcessPath + "通讯设置.json";
        public static string ProcessSettingPath => GlobalVar.allProcessPath + "流程设置.json";

        public VisionForm()
        {
            Size = new Size(1280, 860);
            StartPosition = FormStartPosition.CenterScreen;

            // Both menus are rebuilt each time they open, so newly added communicators and
            // products show up.
            menuCommunicators.DropDownOpening += (s, e) => BuildCommunicatorMenu();
            menuProducts.DropDownOpening += (s, e) => BuildProductMenu();
            menuSave.Click += (s, e) => SaveAll();
            BuildCommunicatorMenu();
            BuildProductMenu();
            menuStrip.Items.AddRange(new ToolStripItem[] { menuCommunicators, menuProducts, menuSave });

            tabControl.Dock = DockStyle.Fill;
            // Repaints the newly shown tab together with its child controls.
            tabControl.SelectedIndexChanged += (s, e) => tabControl.SelectedTab?.Invalidate(true);
            lstLog.Dock = DockStyle.Fill;
            // LstLog_DrawItem draws each item, colored by its log type.
            lstLog.DrawMode = DrawMode.OwnerDrawFixed;
            lstLog.DrawItem += LstLog_DrawItem;
            var split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            split.Panel1.Controls.Add(tabControl);
            split.Panel2.Controls.Add(lstLog);
            Controls.Add(split);
            Controls.Add(menuStrip);
            MainMenuStrip = menuStrip;
            split.SplitterDistance = 640;

            // Subscribed before LoadProduct, because adding each flow folder to dicProcesses
            // relies on this handler to load the flow and create its tab.
            GlobalVar.dicProcesses.DictionaryChanged += DicProcesses_DictionaryChanged;
            // Closing the window disconnects communicators and closes cameras.
            FormClosed += (s, e) => UnloadProduct();
            LoadProduct();
        }

        protected override void Dispose(bool disposing)
        {
            // GlobalVar.dicProcesses is static and outlives the form, so the handler is detached
            // to keep it from reaching a disposed window.
            GlobalVar.dicProcesses.DictionaryChanged -= DicProcesses_DictionaryChanged;
            base.Dispose(disposing);
        }

        public void LogInfo(string msg, LogInfoType type)
        {
            // Every message goes to the log file, NOSHOW ones included. Only the others reach the
            // list, and none do after the form is disposed.
            Tool.AddLog($"[{type}]{msg}");
            if (type == LogInfoType.NOSHOW || IsDisposed) return;
            // Triggered runs log from worker threads. BeginInvoke posts the entry to the UI thread
            // without making the worker wait.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => ShowLog(msg, type)));
                return;
            }
            ShowLog(msg, type);
        }

        private void ShowLog(string msg, LogInfoType type)
        {
            lstLog.Items.Add(Tuple.Create($"[{DateTime.Now:HH:mm:ss}][{type}]{msg}", type));
            // Scrolls so the newest line stays visible.
            lstLog.TopIndex = lstLog.Items.Count - 1;
        }

        private void LstLog_DrawItem(object sender, DrawItemEventArgs e)
        {
            // Index is -1 when there is nothing to draw.
            if (e.Index < 0) return;
            // ShowLog adds each item as a pair of display text and log type.
            var item = (Tuple<string, LogInfoType>)lstLog.Items[e.Index];
            e.DrawBackground();
            var color = item.Item2 switch
            {
                LogInfoType.PASS => Color.Green,
                LogInfoType.WARN => Color.DarkOrange,
                LogInfoType.ERROR => Color.Red,
                _ => e.ForeColor
            };
            TextRenderer.DrawText(e.Graphics, item.Item1, e.Font, e.Bounds, color, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
        }

        #region 产品

        /// <summary>
        /// Everything of the product named 当前产品 in the settings file.
        /// </summary>
        private void LoadProduct()
        {
            // The product name is set before anything is read from GlobalVar.allProcessPath, the
            // product folder.
            Tool.ReadStringConfig("当前产品", out string product);
            GlobalVar.strProductName = product;
            Text = $"视觉软件 [{product}]";
            Directory.CreateDirectory(GlobalVar.allProcessPath);
            // Communicators and cameras are loaded before the flows, because each ProcessRunBll is
            // built with GlobalVar.dicCameras and GlobalVar.dicCommunicators.
            LoadCommunicators();
            LoadCameras();
            // Each settings file loads on its own, so a damaged one is logged while the rest still
            // load.
            TryLoad("流程布局", LayoutPage.LoadLayouts);
            TryLoad("流程表格", CsvPage.LoadCsvSettings);
            TryLoad("运行设置", () => RunSettingPage.LoadRunSetting(RunSettingPage.DefaultPath));
            TryLoad("流程设置", LoadProcessSetting);

            // 主界面 and 流程设置 are added first so that the flow tabs follow them.
            allProcessesPage = new AllProcessesPage();
            tabControl.TabPages.Add(allProcessesPage);
            settingEditPage = new SettingEditPage { LogInfo = LogInfo };
            tabControl.TabPages.Add(new MyPage(settingEditPage));
            // Each subfolder of the product folder is a flow of that name. Adding it reaches
            // AddProcess through DictionaryChanged, which loads the flow and appends its tab, in
            // the comparer's order.
            foreach (var dir in Directory.GetDirectories(GlobalVar.allProcessPath).Select(Path.GetFileName).OrderBy(n => n, new NaturalStringComparer()))
                GlobalVar.dicProcesses.TryAdd(dir, new ProcessRunBll(dir, GlobalVar.dicCameras, GlobalVar.dicCommunicators));
            LogInfo($"加载产品[{product}]完成", LogInfoType.INFO);
        }

        private void TryLoad(string what, Action load)
        {
            try
            {
                load();
            }
            catch (Exception ex)
            {
                LogInfo($"加载{what}失败,原因是{ex.Message}", LogInfoType.ERROR);
            }
        }

        /// <summary>
        /// Closes the product's devices and drops its flows, tabs and settings.
        /// </summary>
        private void UnloadProduct()
        {
            // Devices are disconnected or closed before their dictionaries are cleared, so nothing
            // stays open after a product switch.
            foreach (var communicator in GlobalVar.dicCommunicators.Values) communicator.Disconnect();
            GlobalVar.dicCommunicators.Clear();
            foreach (var camera in GlobalVar.dicCameras.Values) camera.Close();
            GlobalVar.dicCameras.Clear();
            GlobalVar.dicProcesses.Clear();
            // A copy is enumerated because pages are removed inside the loop. Every tab, 主界面 and
            // 流程设置 included, is disposed, and LoadProduct builds new ones.
            foreach (TabPage page in tabControl.TabPages.Cast<TabPage>().ToList())
            {
                tabControl.TabPages.Remove(page);
                page.Dispose();
            }
            GlobalVar.dicLayout.Clear();
            GlobalVar.dicProcessSetting.Clear();
            GlobalVar.dicCsvSetting.Clear();
        }

        private void BuildProductMenu()
        {
            menuProducts.DropDownItems.Clear();
            menuProducts.DropDownItems.Add("新建产品", null, (s, e) =>
            {
                using (var form = new CreateProductForm())
                    form.ShowDialog();
            });
            menuProducts.DropDownItems.Add(new ToolStripSeparator());
            // 产品列表 is comma-separated and empty entries are skipped, so "A,,B" gives A and B. The
            // current product is shown checked.
            Tool.ReadStringConfig("产品列表", out string products);
            foreach (var product in products.Split(',').Where(p => !string.IsNullOrEmpty(p)))
            {
                var item = new ToolStripMenuItem(product) { Checked = product == GlobalVar.strProductName };
                item.Click += (s, e) => SwitchProduct(product);
                menuProducts.DropDownItems.Add(item);
            }
        }

        public void SwitchProduct(string product)
        {
            // Choosing the current product does nothing. The config is written before anything is
            // unloaded, so a failed write leaves the current product running.
            if (product == GlobalVar.strProductName) return;
            if (!Tool.WriteConfig("当前产品", product))
            {
                LogInfo($"切换产品[{product}]失败", LogInfoType.ERROR);
                return;
            }
            // Unload comes before load because LoadProduct adds to the same global dictionaries
            // and tab control.
            UnloadProduct();
            LoadProduct();
        }

        #endregion

        #region 流程

        private void DicProcesses_DictionaryChanged(object sender, DictionaryChangedEventArgs<string, ProcessRunBll> e)
        {
            if (InvokeRequired)
            {
                // Invoke runs the handler on the UI thread and makes the caller wait until the tab
                // work is done.
                Invoke(new Action(() => DicProcesses_DictionaryChanged(sender, e)));
                return;
            }
            switch (e.ChangeType)
            {
                case DictionaryChangeType.Added:
                    AddProcess(e.NewKey, e.NewValue);
                    break;
                case DictionaryChangeType.Removed:
                    // A flow that failed to load has no tab, so page is null and only the log
                    // entry is written.
                    var page = FindProcessPage(e.OldKey);
                    if (page != null)
                    {
                        tabControl.TabPages.Remove(page);
                        page.Dispose();
                    }
                    LogInfo($"移除流程[{e.OldKey}]", LogInfoType.INFO);
                    break;
                case DictionaryChangeType.Renamed:
                    RenameProcess(e.OldKey, e.NewKey, e.NewValue);
                    break;
            }
        }

        /// <summary>
        /// A flow's tab is the MyPage holding a ProcessPage whose Name is the flow name;
        /// RenameProcess keeps that Name in step.
        /// </summary>
        private MyPage FindProcessPage(string name) =>
            tabControl.TabPages.OfType<MyPage>().FirstOrDefault(p => p.UserControl is ProcessPage && p.Name == name);

        /// <summary>
        /// A flow that fails to load keeps no tab and no layout panel, so it neither runs nor has
        /// its files saved over.
        /// </summary>
        private void AddProcess(string name, ProcessRunBll bll)
        {
            // Set before Load so that messages logged while loading reach the log.
            bll.LogInfo = LogInfo;
            if (!bll.Load(out string msg))
            {
                // A null nodesControl marks the failed flow: RunRow logs it as missing instead of
                // running it, and SaveAll skips it.
                bll.nodesControl = null;
                LogInfo($"流程[{name}]加载失败,原因是{msg}", LogInfoType.ERROR);
                return;
            }
            LogInfo($"流程[{name}]{msg}", LogInfoType.INFO);
            var page = new ProcessPage(name, bll) { LogInfo = LogInfo };
            tabControl.TabPages.Add(new MyPage(page));
        }

        /// <summary>
        /// The flow's name, folder and tab follow the new name.
        /// </summary>
        private void RenameProcess(string oldName, string newName, ProcessRunBll bll)
        {
            try
            {
                // The folder is moved only if it exists. When the move throws, the flow and its
                // tab keep the old name and the failure is logged.
                if (Directory.Exists(GlobalVar.allProcessPath + oldName))
                    Directory.Move(GlobalVar.allProcessPath + oldName, GlobalVar.allProcessPath + newName);
                bll.Name = newName;
                var page = FindProcessPage(oldName);
                if (page != null)
                    page.Name = page.Text = page.UserControl.Name = page.UserControl.Text = newName;
                LogInfo($"流程[{oldName}]重命名为[{newName}]", LogInfoType.PASS);
            }
            catch (Exception ex)
            {
                LogInfo($"流程[{oldName}]重命名为[{newName}]失败,原因是{ex.Message}", LogInfoType.ERROR);
            }
        }

        #endregion

        #region 通讯与相机

        private void LoadCommunicators()
        {
            // Without this file the product has no communicators.
            if (!File.Exists(CommunicatorsPath)) return;
            try
            {
                var list = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(File.ReadAllText(CommunicatorsPath, Encoding.UTF8));
                foreach (var item in list ?? new List<Dictionary<string, string>>())
                {
                    // 类型 is a class name in the MyCommunicators namespace of BaseCommunicator's
                    // assembly, built with 名称 as its constructor argument. Any exception, such as
                    // a missing key, ends the loop; communicators already added stay.
                    var type = typeof(BaseCommunicator).Assembly.GetType("MyCommunicators." + item["类型"]);
                    var communicator = (BaseCommunicator)Activator.CreateInstance(type, item["名称"]);
                    communicator.CommunicatorConnections.Add("地址", item["地址"]);
                    communicator.CommunicatorConnections.Add("端口", item["端口"]);
                    // A communicator that fails to connect is still kept, so it is saved again and
                    // listed in the menu.
                    if (communicator.Connect())
                        LogInfo($"通讯[{communicator.Name}]连接成功", LogInfoType.PASS);
                    else
                        LogInfo($"通讯[{communicator.Name}]连接失败,原因是{communicator.Msg}", LogInfoType.ERROR);
                    AddCommunicator(communicator);
                }
            }
            catch (Exception ex)
            {
                LogInfo($"加载通讯失败,原因是{ex.Message}", LogInfoType.ERROR);
            }
        }

        private static bool SaveCommunicators()
        {
            try
            {
                // Only the type name, 名称, 地址 and 端口 are written, the same four keys
                // LoadCommunicators reads back.
                var list = GlobalVar.dicCommunicators.Values.Select(c => new Dictionary<string, string>
                {
                    { "类型", c.GetType().Name },
                    { "名称", c.Name },
                    { "地址", c.CommunicatorConnections["地址"]?.ToString() },
                    { "端口", c.CommunicatorConnections["端口"]?.ToString() },
                }).ToList();
                Directory.CreateDirectory(GlobalVar.allProcessPath);
                File.WriteAllText(CommunicatorsPath, JsonConvert.SerializeObject(list, Formatting.Indented), Encoding.UTF8);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Kept, and heard by the trigger table.
        /// </summary>
        private void AddCommunicator(BaseCommunicator communicator)
        {
            // The handler reads communicator.Name when a message arrives, so trigger rows are
            // matched against the name the communicator has at that moment.
            communicator.MessageReceived += message => Communicator_MessageReceived(communicator.Name, message);
            // TryAdd keeps the first communicator under a given name; a later one with the same
            // name is not stored.
            GlobalVar.dicCommunicators.TryAdd(communicator.Name, communicator);
        }

        private void LoadCameras()
        {
            // Each enumerated camera is kept even if Open fails, after its error is logged, and
            // its triggers go to the trigger table.
            foreach (var camera in SdkCamera.EnumerateCameras())
            {
                if (!camera.Open())
                    LogInfo($"相机[{camera.Name}]{camera.Msg}", LogInfoType.ERROR);
                camera.ImageTriggered += Camera_ImageTriggered;
                GlobalVar.dicCameras.TryAdd(camera.Name, camera);
            }
        }

        private void BuildCommunicatorMenu()
        {
            menuCommunicators.DropDownItems.Clear();
            menuCommunicators.DropDownItems.Add("新建", null, (s, e) => NewCommunicator());
            menuCommunicators.DropDownItems.Add(new ToolStripSeparator());
            // Each item opens a non-modal CommunicatorForm for that communicator.
            foreach (var communicator in GlobalVar.dicCommunicators.Values.OrderBy(c => c.Name, new NaturalStringComparer()))
                menuCommunicators.DropDownItems.Add(communicator.Name, null, (s, e) => new CommunicatorForm(communicator, communicator.Name).Show());
        }

        /// <summary>
        /// A communicator that CreateCommunicatorForm created (and connected) is kept under a name
        /// not in use and saved.
        /// </summary>
        private void NewCommunicator()
        {
            using (var form = new CreateCommunicatorForm())
            {
                form.ShowDialog();
                // Closing the form without creating anything leaves everything unchanged.
                if (!form.bCreate || form.communicator == null) return;
                var communicator = form.communicator;
                while (GlobalVar.dicCommunicators.ContainsKey(communicator.Name)) communicator.Name += "副本";
                AddCommunicator(communicator);
                if (SaveCommunicators()) LogInfo($"新建通讯[{communicator.Name}]成功", LogInfoType.PASS);
                else LogInfo($"保存通讯[{communicator.Name}]失败", LogInfoType.ERROR);
            }
        }

        #endregion

        #region 保存

        private void LoadProcessSetting()
        {
            // Rows get keys 0..n-1 in file order, so TriggerRows runs them in that order; a file
            // holding JSON null gives no rows.
            GlobalVar.dicProcessSetting.Clear();
            if (!File.Exists(ProcessSettingPath)) return;
            var rows = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(File.ReadAllText(ProcessSettingPath, Encoding.UTF8));
            for (int i = 0; i < (rows?.Count ?? 0); i++)
                GlobalVar.dicProcessSetting.TryAdd(i, new ConcurrentDictionary<string, string>(rows[i]));
        }

        /// <summary>
        /// Writes the trigger table (流程设置.json in the product folder); false when it cannot.
        /// </summary>
        public static bool SaveAllProcessSetting()
        {
            try
            {
                // Written in key order as plain dictionaries, so reloading restores the same row
                // order.
                var rows = GlobalVar.dicProcessSetting.OrderBy(r => r.Key).Select(r => new Dictionary<string, string>(r.Value)).ToList();
                Directory.CreateDirectory(GlobalVar.allProcessPath);
                File.WriteAllText(ProcessSettingPath, JsonConvert.SerializeObject(rows, Formatting.Indented), Encoding.UTF8);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 保存: every flow and every setting of the product.
        /// </summary>
        public void SaveAll()
        {
            bool ok = true;
            foreach (var bll in GlobalVar.dicProcesses.Values)
            {
                // Flows that failed to load are skipped, so their files are not overwritten.
                if (bll.nodesControl == null) continue;
                if (!bll.Save(out string msg))
                {
                    ok = false;
                    LogInfo($"流程[{bll.Name}]{msg}", LogInfoType.ERROR);
                }
            }
            // Single & rather than && makes every save run even after one fails, and any failure
            // clears ok.
            ok &= SaveAllProcessSetting() & SaveCommunicators() & LayoutPage.Save() & CsvPage.Save() & settingEditPage.SaveRunSetting();
            if (ok) LogInfo("保存成功", LogInfoType.PASS);
            else LogInfo("保存失败", LogInfoType.ERROR);
        }

        #endregion
    }
}
