/*
 * A user control with four tabs. The first tab shows one tile per process from
 * GlobalVar.dicProcesses and a grid of trigger settings from GlobalVar.dicProcessSetting, and the
 * other three tabs host RunSettingPage, LayoutPage and CsvPage. dicProcessSetting maps a row index
 * to a dictionary keyed by the grid's column header texts. Each Paint rebuilds the tiles and the
 * grid from these shared dictionaries, so any handler that changes a dictionary calls Invalidate
 * or LoadData to show the change. Cell edits are written back one at a time, and the save button
 * renumbers every row and persists them through VisionForm.SaveAllProcessSetting.
 */
using MyControls;
using MyControls.Events;
using MyControls.Forms;
using MyProcesses;
using MyVision.Forms.Pages.SettingPage;
using System.Collections.Concurrent;
using System.Windows.Forms;

namespace MyVision.Forms.Pages
{
    public partial class SettingEditPage : UserControl
    {
        #region 变量列表
        /// <summary>
        /// Optional log sink; every call site uses ?.Invoke, so leaving it unset only silences
        /// messages.
        /// </summary>
        public Action<string, LogInfoType>? LogInfo;
        #endregion

        #region 私有成员
        /// <summary>
        /// Created together with this control and placed in their tab pages by the constructor,
        /// which can only happen after InitializeComponent has created those pages.
        /// </summary>
        private RunSettingPage RunSettingPage = new RunSettingPage();
        private LayoutPage LayoutPage = new LayoutPage();
        private CsvPage CsvPage = new CsvPage();
        #endregion

        public SettingEditPage()
        {
            this.Name = "SettingEditPage";
            this.Text = "流程设置";
            InitializeComponent();
            // Swallows grid data errors for the lifetime of the control; the handler is attached
            // here rather than in the designer.
            dataGridView.DataError += dataGridView_DataError;
            this.pageSetting.Controls.Add(this.RunSettingPage);
            this.RunSettingPage.Dock = DockStyle.Fill;
            this.pageLayout.Controls.Add(LayoutPage);
            LayoutPage.Dock = DockStyle.Fill;
            this.pageCsv.Controls.Add(CsvPage);
            CsvPage.Dock = DockStyle.Fill;
        }

        /// <summary>
        /// Writes the run settings as 运行设置 shows them; a page never shown loads them first.
        /// </summary>
        public bool SaveRunSetting()
        {
            // The same call SettingEditPage_Paint makes on every repaint, so saving works even if
            // this page has never painted.
            RunSettingPage.LoadFromJson("");
            return RunSettingPage.Save();
        }

        /// <summary>
        /// Runs on every repaint, not once, so each repaint rebuilds all tiles and, when any
        /// process exists, the whole grid. An edit still open in a cell is lost; committed edits
        /// survive because CellEndEdit has already stored them.
        /// </summary>
        private void SettingEditPage_Paint(object sender, PaintEventArgs e)
        {
            RunSettingPage.LoadFromJson("");
            // 创建流程
            // The last paint's tiles are detached and released before new ones are built.
            var oldItems = uiFlowLayoutPanel1.Controls.OfType<UserItem>().ToList();
            // The old tiles are removed before they are disposed, and RemoveFlowEvent drops their
            // Rename and Delete subscriptions so a disposed tile keeps no handler into this page.
            uiFlowLayoutPanel1.Controls.Clear();
            foreach (var oldItem in oldItems)
            {
                RemoveFlowEvent(oldItem);
                oldItem.Dispose();
            }
            // With no processes, neither tiles nor grid are rebuilt, and the grid keeps whatever
            // it showed before.
            if (GlobalVar.dicProcesses.Count > 0)
            {
                // Tile order comes from this NaturalStringComparer sort, not from dictionary
                // enumeration order.
                List<string> keys = GlobalVar.dicProcesses.Keys
                      .OrderBy(k => k, new NaturalStringComparer())
                      .ToList();
                foreach (var key in keys)
                {
                    // The rate is formatted with its default ToString, so a Rate_OK of 95 shows as
                    // "[95%]".
                    var passrate = GlobalVar.dicProcesses[key].Rate_OK.ToString() + "%";

                    // An empty key returns from the whole handler: the remaining tiles and
                    // LoadData are skipped for this paint.
                    if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(passrate))
                        return;

                    UserItem userItem = new UserItem(new[] { "重命名", "移除" });
                    // The tile's Name is the process key; RenameEvent and DeleteEvent find a tile
                    // by comparing this Name with the name they receive.
                    userItem.Name = key;
                    userItem.Text = "[" + passrate + "]";
                    // Colour reflects only the last run's Result: true gives Pass, anything else
                    // Fail.
                    if (GlobalVar.dicProcesses[key].Result)
                        userItem.state = MyControls.State.Pass;
                    else
                        userItem.state = MyControls.State.Fail;
                    // Subscribed on every paint; the next paint unsubscribes this tile before
                    // disposing it.
                    LoadFlowEvent(userItem);
                    uiFlowLayoutPanel1.Controls.Add(userItem);
                }

                LoadData();
            }
        }

        private void btnAddProcess_Click(object? sender, EventArgs e)
        {
            // The name starts from the current count and grows a suffix until it is unused. With
            // keys 流程0 and 流程2 the count is 2, so 流程2 is taken and the loop yields 流程2副本.
            string name = "流程" + GlobalVar.dicProcesses.Count.ToString();
            while (GlobalVar.dicProcesses.ContainsKey(name))
                name += "副本";

            if (string.IsNullOrEmpty(name))
                return;
            // The new process gets the shared camera and communicator dictionaries.
            GlobalVar.dicProcesses.TryAdd(name, new ProcessRunBll(name, GlobalVar.dicCameras, GlobalVar.dicCommunicators));
            LogInfo?.Invoke($"添加流程[{name}]成功", LogInfoType.PASS);

            // The new tile appears only through the Paint this triggers.
            this.Invalidate();
        }

        private void LoadFlowEvent(UserItem flow)
        {
            flow.MenuItem1ClickedEvent += RenameEvent;
            flow.MenuItem2ClickedEvent += DeleteEvent;
        }

        private void RemoveFlowEvent(UserItem flow)
        {
            flow.MenuItem1ClickedEvent -= RenameEvent;
            flow.MenuItem2ClickedEvent -= DeleteEvent;
        }

        /// <summary>
        /// The Name parameter shadows the control's own Name property throughout this method.
        /// </summary>
        private void RenameEvent(string Name, string Text)
        {
            RenameForm renameForm = new RenameForm(Name, true);
            renameForm.ShowDialog();

            if (!renameForm.bRename)
                return;

            // Checked against all keys, so entering the unchanged name also reports a duplicate.
            if (GlobalVar.dicProcesses.ContainsKey(renameForm.strNewName))
            {
                MessageBox.Show("命名重复!", "异常");
                return;
            }

            // Casts every child to UserItem, which holds because Paint adds nothing else to this
            // panel.
            for (int i = 0; i < uiFlowLayoutPanel1.Controls.Count; i++)
            {
                UserItem item = (UserItem)uiFlowLayoutPanel1.Controls[i];
                string oldName = item.Name;

                if (oldName != Name)
                    continue;

                item.Name = renameForm.strNewName;

                string oldKey = oldName;
                string newKey = renameForm.strNewName;

                // 修改调度里面的流程显示名字，人为修改
                if (GlobalVar.dicProcesses.ContainsKey(oldKey))
                {
                    // The process is saved before the key changes, and the key changes only if
                    // that save succeeds. On failure the tile is renamed back, so tile and
                    // dictionary agree.
                    if (GlobalVar.dicProcesses[oldKey].Save(out var err))
                        GlobalVar.dicProcesses.TryRename(oldKey, newKey);
                    else
                    {
                        // The flow keeps its name, and so does its tile.
                        item.Name = oldKey;
                        LogInfo?.Invoke($"流程[{oldKey}]重命名失败,原因是{err}", LogInfoType.ERROR);
                    }
                }

                // 重绘文字
                item.Refresh();
            }
        }

        private void DeleteEvent(string Name, string Text)
        {
            try
            {
                // Deferred through BeginInvoke so the dialog and removal run after the tile's menu
                // handler has returned. The catch covers only this call, not exceptions raised
                // later inside the action.
                this.BeginInvoke(new Action(() =>
                {
                    for (int i = 0; i < uiFlowLayoutPanel1.Controls.Count; i++)
                    {
                        UserItem item = (UserItem)uiFlowLayoutPanel1.Controls[i];
                        string itemName = item.Name;
                        if (itemName != Name) continue;
                        // Only Yes deletes; No and Cancel both leave everything unchanged.
                        DialogResult r = MessageBox.Show(
                            $"确定要删除[{itemName}]？该操作是不可恢复的",
                            "删除确认",
                            MessageBoxButtons.YesNoCancel
                        );

                        if (r == DialogResult.Yes)
                        {
                            RemoveFlowEvent(item);
                            // Removes the tile at index i, the one matched above, after its
                            // subscriptions are dropped.
                            uiFlowLayoutPanel1.Controls.Remove(uiFlowLayoutPanel1.Controls[i]);
                            GlobalVar.dicProcesses.TryRemove(itemName, out ProcessRunBll bll);

                            // The folder path is built by plain concatenation with no separator
                            // added, and its whole tree is deleted recursively.
                            string dir = GlobalVar.allProcessPath + itemName;
                            if (Directory.Exists(dir))
                                Directory.Delete(dir, true);
                        }
                    }
                }));
            }
            catch { }
        }

        /// <summary>
        /// Rebuilds columns and rows from scratch, so combo lists always reflect the current
        /// processes, communicators and cameras.
        /// </summary>
        private void LoadData()
        {
            // Without the blank new row, Rows.Count counts only data rows, which btnAdd_Click uses
            // as the next dicProcessSetting key.
            dataGridView.AllowUserToAddRows = false;
            // Left first, while its column exists: Mono's grid throws when the current cell's
            // column is cleared away (e.g. after a click on a 关联结果 button).
            dataGridView.CurrentCell = null;
            dataGridView.Columns.Clear();
            dataGridView.Rows.Clear();
            dataGridView.DataSource = null;


            // Column order is fixed at TableName 0 through ConnectResult 9. CellBeginEdit and
            // btnSaveProcessSetting_Click rely on these indexes, and CellEndEdit relies on each
            // header text matching a dicProcessSetting key.
            DataGridViewComboBoxColumn tableNameColumn = new DataGridViewComboBoxColumn();
            tableNameColumn.HeaderText = "流程名";
            tableNameColumn.Name = "TableName";
            tableNameColumn.Items.Add("无");
            foreach (string processName in GlobalVar.dicProcesses.Keys)
                tableNameColumn.Items.Add(processName);
            dataGridView.Columns.Add(tableNameColumn);

            var triggerComNameColumn = new DataGridViewComboBoxColumn
            {
                HeaderText = "触发通讯",
                Name = "TriggerComName"
            };
            triggerComNameColumn.Items.Add("无");
            foreach (string comName in GlobalVar.dicCommunicators.Keys)
                triggerComNameColumn.Items.Add(comName);
            // Trigger choices include cameras; the success and failure columns below list
            // communicators only.
            foreach (string comName in GlobalVar.dicCameras.Keys)
                triggerComNameColumn.Items.Add(comName);
            dataGridView.Columns.Add(triggerComNameColumn);
            dataGridView.Columns.Add("TriggerString", "触发字符");

            var passComNameColumn = new DataGridViewComboBoxColumn
            {
                HeaderText = "成功通讯",
                Name = "PassComName"
            };
            passComNameColumn.Items.Add("无");
            foreach (string comName in GlobalVar.dicCommunicators.Keys)
                passComNameColumn.Items.Add(comName);
            dataGridView.Columns.Add(passComNameColumn);
            dataGridView.Columns.Add("PassString", "成功字符");

            var errorComNameColumn = new DataGridViewComboBoxColumn
            {
                HeaderText = "失败通讯",
                Name = "ErrorComName"
            };
            errorComNameColumn.Items.Add("无");
            foreach (string comName in GlobalVar.dicCommunicators.Keys)
                errorComNameColumn.Items.Add(comName);
            dataGridView.Columns.Add(errorComNameColumn);
            dataGridView.Columns.Add("ErrorString", "失败字符");


            // Plain text columns, so any text, numeric or not, is accepted and stored as typed.
            dataGridView.Columns.Add("RetestTimes", "重测次数");
            dataGridView.Columns.Add("ConnectProcess", "关联流程");
            // With UseColumnTextForButtonValue false, each button shows its own cell value, set
            // per row below, and the column Text is not shown.
            var connectColumn = new DataGridViewButtonColumn
            {
                HeaderText = "关联结果",
                Name = "ConnectResult",
                Text = "未关联",
                UseColumnTextForButtonValue = false
            };
            dataGridView.Columns.Add(connectColumn);
            // 只遍历一次字典
            foreach (var kvp in GlobalVar.dicProcessSetting.OrderBy(kvp => kvp.Key))
            {
                // Every entry must hold all ten keys, because the indexer throws
                // KeyNotFoundException on a missing one and would end LoadData part way.
                string tableName = kvp.Value["流程名"];
                string trigger = kvp.Value["触发通讯"];
                string triggertStr = kvp.Value["触发字符"];
                string pass = kvp.Value["成功通讯"];
                string passStr = kvp.Value["成功字符"];
                string err = kvp.Value["失败通讯"];
                string errStr = kvp.Value["失败字符"];
                string retestTimes = kvp.Value["重测次数"];
                string connectProcess = kvp.Value["关联流程"];
                string connectResult = kvp.Value["关联结果"];

                // Empty or whitespace-only results show as 未关联.
                if (string.IsNullOrEmpty(connectResult) || connectResult.Trim() == "")
                    connectResult = "未关联";

                // Replaced only when the name is neither a communicator nor a camera and both
                // dictionaries are non-empty. Then anything but 无 becomes the first communicator
                // in enumeration order, and the change is written back to dicProcessSetting in
                // memory. For example, a missing COM9 becomes that first communicator, but with no
                // cameras it is left as is.
                if (!GlobalVar.dicCommunicators.ContainsKey(trigger) && GlobalVar.dicCommunicators.Count > 0 && !GlobalVar.dicCameras.ContainsKey(trigger) && GlobalVar.dicCameras.Count > 0)
                {
                    if (trigger != "无")
                        trigger = GlobalVar.dicCommunicators.ElementAt(0).Key;
                    kvp.Value["触发通讯"] = trigger;
                }

                // The same fallback for success and failure, gated only on communicators.
                if (!GlobalVar.dicCommunicators.ContainsKey(pass) && GlobalVar.dicCommunicators.Count > 0)
                {
                    if (pass != "无")
                        pass = GlobalVar.dicCommunicators.ElementAt(0).Key;
                    kvp.Value["成功通讯"] = pass;
                }

                if (!GlobalVar.dicCommunicators.ContainsKey(err) && GlobalVar.dicCommunicators.Count > 0)
                {
                    if (err != "无")
                        err = GlobalVar.dicCommunicators.ElementAt(0).Key;
                    kvp.Value["失败通讯"] = err;
                }

                // Nine values fill columns 0 to 8 in order. Rows are added in key order into an
                // emptied grid, so idx equals the key only while the keys run 0..n-1 with no gap.
                int idx = dataGridView.Rows.Add(
                    tableName,
                    trigger,
                    triggertStr,
                    pass,
                    passStr,
                    err,
                    errStr,
                    retestTimes,
                    connectProcess
                );
                dataGridView.Rows[idx].Cells["ConnectResult"].Value = connectResult;
            }
        }

        /// <summary>
        /// Suppresses grid exceptions such as a combo value missing from its Items, e.g. a process
        /// name removed after the setting was stored.
        /// </summary>
        private void dataGridView_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            e.ThrowException = false;
        }

        /// <summary>
        /// Item lists are refilled at each edit start, so a cell offers the names present right now
        /// rather than when LoadData ran.
        /// </summary>
        private void dataGridView_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            if (e.ColumnIndex == 0 && dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex] != null &&
            dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex] is DataGridViewComboBoxCell comboBoxCell)
            {
                comboBoxCell.Items.Clear();
                comboBoxCell.Items.Add("无");
                foreach (string processName in GlobalVar.dicProcesses.Keys)
                    comboBoxCell.Items.Add(processName);
            }

            // Column 1 gets communicators and cameras. Columns 3 and 5 pass this block too, but
            // the next block clears them again, so they end with communicators only.
            if ((e.ColumnIndex == 1 || e.ColumnIndex == 3 || e.ColumnIndex == 5) && dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex] != null &&
            dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex] is DataGridViewComboBoxCell comboBoxCell1)
            {
                comboBoxCell1.Items.Clear();
                comboBoxCell1.Items.Add("无");
                foreach (string comName in GlobalVar.dicCommunicators.Keys)
                    comboBoxCell1.Items.Add(comName);
                foreach (string cameraName in GlobalVar.dicCameras.Keys)
                    comboBoxCell1.Items.Add(cameraName);
            }

            if ((e.ColumnIndex == 3 || e.ColumnIndex == 5) && dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex] != null &&
            dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex] is DataGridViewComboBoxCell comboBoxCell2)
            {
                comboBoxCell2.Items.Clear();
                comboBoxCell2.Items.Add("无");
                foreach (string comName in GlobalVar.dicCommunicators.Keys)
                    comboBoxCell2.Items.Add(comName);
            }
        }
        /// <summary>
        /// Stores the edit at once (header text = key), since the next Paint rebuilds the grid
        /// from dicProcessSetting, whose keys are the row indexes.
        /// </summary>
        private void dataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            int row = e.RowIndex;
            int col = e.ColumnIndex;
            // Rows with no entry under their index are not stored.
            if (GlobalVar.dicProcessSetting.TryGetValue(row, out var item))
                item[dataGridView.Columns[col].HeaderText] = dataGridView.Rows[row].Cells[col].Value?.ToString() ?? "";
        }

        /// <summary>
        /// dicProcessSetting is keyed by row index, so the rows after the deleted one move up a
        /// key.
        /// </summary>
        private void dataGridView_UserDeletingRow(object sender, DataGridViewRowCancelEventArgs e)
        {
            var rowToDelete = e.Row;
            // Cell 0 is the process name, read only for the log message; a null name prints as
            // empty.
            var nameCell = rowToDelete.Cells[0];
            var nameValue = nameCell?.Value?.ToString();

            var result = MessageBox.Show(
                "确定要删除？该操作是不可恢复的",
                "删除确认",
                MessageBoxButtons.YesNo
            );

            if (result == DialogResult.No)
            {
                e.Cancel = true;
            }
            else
            {
                LogInfo?.Invoke($"流程[{nameValue}]删除触发设置", LogInfoType.INFO);
                // Shifts the later entries down one key. With keys 0–3 and row 1 deleted: 1 is
                // removed, 2 moves to 1, 3 moves to 2, and the loop stops when TryRemove(4) fails.
                GlobalVar.dicProcessSetting.TryRemove(e.Row.Index, out _);
                for (int i = e.Row.Index + 1; GlobalVar.dicProcessSetting.TryRemove(i, out var next); i++)
                    GlobalVar.dicProcessSetting[i - 1] = next;
            }
        }

        private void dataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                // Clicks on the header row arrive with RowIndex -1 and are ignored.
                if (e.ColumnIndex == dataGridView.Columns["ConnectResult"].Index && e.RowIndex >= 0)
                {
                    string name = dataGridView.Rows[e.RowIndex].Cells["TableName"].Value?.ToString();
                    if (string.IsNullOrEmpty(name))
                        return;
                    // A name with no process, such as 无, makes this lookup throw, and the empty
                    // catch turns the click into a no-op.
                    ProcessOutputsSelectForm form = new ProcessOutputsSelectForm(GlobalVar.dicProcesses[name].dicInputsMapping, GlobalVar.dicProcesses[name].dicOutputsMapping, "");
                    form.ShowDialog();
                    // A null or empty SelectedOutput leaves the row unchanged.
                    if (!string.IsNullOrEmpty(form.SelectedOutput))
                    {
                        // The row index is this row's key in dicProcessSetting.
                        GlobalVar.dicProcessSetting[e.RowIndex]["关联结果"] = form.SelectedOutput;
                        dataGridView.Rows[e.RowIndex].Cells["ConnectResult"].Value = form.SelectedOutput;
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// The stored settings are cleared first and rebuilt only from the grid rows, so the grid
        /// is the sole source of what gets saved.
        /// </summary>
        private void btnSaveProcessSetting_Click(object? sender, EventArgs e)
        {
            // 3. 保存当前页面
            GlobalVar.dicProcessSetting.Clear();
            foreach (DataGridViewRow row in dataGridView.Rows)
            {
                // Skips rows with no process name; cells 3 to 9 are then read by index, which
                // needs the ten columns LoadData creates.
                if (row.IsNewRow || row.Cells.Count < 3 || row.Cells[0].Value == null) // 至少要有 TableName 列
                    continue;
                ConcurrentDictionary<string, string> item = new ConcurrentDictionary<string, string>();
                {
                    string tableName = row.Cells[0].Value == null ? "" : row.Cells[0].Value.ToString();
                    string trigger = row.Cells[1].Value == null ? "" : row.Cells[1].Value.ToString();
                    string triggerStr = row.Cells[2].Value == null ? "" : row.Cells[2].Value.ToString();
                    string passCon = row.Cells[3].Value == null ? "" : row.Cells[3].Value.ToString();
                    string passConStr = row.Cells[4].Value == null ? "" : row.Cells[4].Value.ToString();
                    string errCon = row.Cells[5].Value == null ? "" : row.Cells[5].Value.ToString();
                    string errConStr = row.Cells[6].Value == null ? "" : row.Cells[6].Value.ToString();
                    string retestTimes = row.Cells[7].Value == null ? "" : row.Cells[7].Value.ToString();
                    string connectProcess = row.Cells[8].Value == null ? "" : row.Cells[8].Value.ToString();
                    // A missing result is stored as 未关联, matching what LoadData shows for empty
                    // values.
                    string connectResult = row.Cells[9].Value == null ? "未关联" : row.Cells[9].Value.ToString();
                    item.TryAdd("流程名", tableName);
                    item.TryAdd("触发通讯", trigger);
                    item.TryAdd("触发字符", triggerStr);
                    item.TryAdd("成功通讯", passCon);
                    item.TryAdd("成功字符", passConStr);
                    item.TryAdd("失败通讯", errCon);
                    item.TryAdd("失败字符", errConStr);
                    item.TryAdd("重测次数", retestTimes);
                    item.TryAdd("关联流程", connectProcess);
                    item.TryAdd("关联结果", connectResult);

                }

                // Keys run 0..n-1 over the rows kept, so a skipped row leaves no gap.
                GlobalVar.dicProcessSetting.TryAdd(GlobalVar.dicProcessSetting.Count, item);

            }
            // 4. 保存到文件
            if (VisionForm.SaveAllProcessSetting() == false)
            {
                // dicProcessSetting already holds the grid's rows even when writing the file
                // fails.
                MessageBox.Show("保存失败!", "异常");
                LogInfo?.Invoke($"保存流程失败", LogInfoType.ERROR);
                return;
            }
            LogInfo?.Invoke($"保存流程成功", LogInfoType.PASS);

        }

        private void btnAdd_Click(object? sender, EventArgs e)
        {
            string firstProcess = string.Empty;
            if (GlobalVar.dicProcesses.Count > 0)
                firstProcess = GlobalVar.dicProcesses.Keys.ToList()[0];

            var item = new ConcurrentDictionary<string, string>();
            string defaultCom = string.Empty;

            // All three communicator fields default to the first communicator, or stay empty when
            // there is none.
            if (string.IsNullOrEmpty(defaultCom)
                && GlobalVar.dicCommunicators.Count > 0)
                defaultCom = GlobalVar.dicCommunicators.ElementAt(0).Key;

            item.TryAdd("流程名", firstProcess);
            item.TryAdd("触发通讯", defaultCom);
            // Fixed default strings for the trigger, success and failure characters, stored
            // exactly as written.
            item.TryAdd("触发字符", "79 00 03 FF");
            item.TryAdd("成功通讯", defaultCom);
            item.TryAdd("成功字符", "57 42 5F 4F 4B");
            item.TryAdd("失败通讯", defaultCom);
            item.TryAdd("失败字符", "57 42 5F 4E 47");
            item.TryAdd("重测次数", "0");
            item.TryAdd("关联流程", "");
            item.TryAdd("关联结果", "未关联");

            // With rows 0..n-1, Rows.Count gives the next index n.
            GlobalVar.dicProcessSetting.TryAdd(dataGridView.Rows.Count, item);
            LogInfo?.Invoke($"流程[{firstProcess}]新建触发设置", LogInfoType.INFO);
            // Rebuilds the grid even when no process exists, unlike Paint.
            LoadData();
        }
    }
}
