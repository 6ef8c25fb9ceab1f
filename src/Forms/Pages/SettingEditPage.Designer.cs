using System.Drawing;
using System.Windows.Forms;

namespace MyVision.Forms.Pages
{
    partial class SettingEditPage
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        private void InitializeComponent()
        {
            dataGridView = new DataGridView();
            tableLayoutPanel2 = new TableLayoutPanel();
            tableLayoutPanel3 = new TableLayoutPanel();
            btnSaveProcessSetting = new ReaLTaiizor.Controls.ForeverButton();
            btnAdd = new ReaLTaiizor.Controls.HopeButton();
            grpSetting = new ReaLTaiizor.Controls.ParrotGroupBox();
            grpProcess = new ReaLTaiizor.Controls.ParrotGroupBox();
            tableLayoutPanel1 = new TableLayoutPanel();
            uiFlowLayoutPanel1 = new FlowLayoutPanel();
            tableLayoutPanel5 = new TableLayoutPanel();
            btnAddProcess = new ReaLTaiizor.Controls.HopeButton();
            splitContainer1 = new SplitContainer();
            poisonTabControl1 = new ReaLTaiizor.Controls.PoisonTabControl();
            pageProcesses = new TabPage();
            pageSetting = new TabPage();
            pageLayout = new TabPage();
            pageCsv = new TabPage();
            ((System.ComponentModel.ISupportInitialize)dataGridView).BeginInit();
            tableLayoutPanel2.SuspendLayout();
            tableLayoutPanel3.SuspendLayout();
            grpSetting.SuspendLayout();
            grpProcess.SuspendLayout();
            tableLayoutPanel1.SuspendLayout();
            tableLayoutPanel5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)splitContainer1).BeginInit();
            splitContainer1.Panel1.SuspendLayout();
            splitContainer1.Panel2.SuspendLayout();
            splitContainer1.SuspendLayout();
            poisonTabControl1.SuspendLayout();
            pageProcesses.SuspendLayout();
            SuspendLayout();
            // 
            // dataGridView
            // 
            dataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridView.Dock = DockStyle.Fill;
            dataGridView.Location = new Point(3, 3);
            dataGridView.Name = "dataGridView";
            dataGridView.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
            dataGridView.RowTemplate.Height = 25;
            dataGridView.Size = new Size(840, 184);
            dataGridView.TabIndex = 0;
            dataGridView.CellBeginEdit += dataGridView_CellBeginEdit;
            dataGridView.CellContentClick += dataGridView_CellContentClick;
            dataGridView.CellEndEdit += dataGridView_CellEndEdit;
            dataGridView.UserDeletingRow += dataGridView_UserDeletingRow;
            // 
            // tableLayoutPanel2
            // 
            tableLayoutPanel2.ColumnCount = 1;
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel2.Controls.Add(dataGridView, 0, 0);
            tableLayoutPanel2.Controls.Add(tableLayoutPanel3, 0, 1);
            tableLayoutPanel2.Dock = DockStyle.Fill;
            tableLayoutPanel2.Location = new Point(3, 19);
            tableLayoutPanel2.Name = "tableLayoutPanel2";
            tableLayoutPanel2.RowCount = 2;
            tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            tableLayoutPanel2.Size = new Size(846, 240);
            tableLayoutPanel2.TabIndex = 2;
            // 
            // tableLayoutPanel3
            // 
            tableLayoutPanel3.ColumnCount = 6;
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.666666F));
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.666666F));
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.666666F));
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.666666F));
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.666666F));
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.666666F));
            tableLayoutPanel3.Controls.Add(btnSaveProcessSetting, 5, 0);
            tableLayoutPanel3.Controls.Add(btnAdd, 4, 0);
            tableLayoutPanel3.Dock = DockStyle.Fill;
            tableLayoutPanel3.Location = new Point(3, 193);
            tableLayoutPanel3.Name = "tableLayoutPanel3";
            tableLayoutPanel3.RowCount = 1;
            tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel3.Size = new Size(840, 44);
            tableLayoutPanel3.TabIndex = 1;
            // 
            // btnSaveProcessSetting
            // 
            btnSaveProcessSetting.BackColor = Color.Transparent;
            btnSaveProcessSetting.BaseColor = Color.FromArgb(35, 168, 109);
            btnSaveProcessSetting.Dock = DockStyle.Fill;
            btnSaveProcessSetting.Font = new Font("宋体", 12F, FontStyle.Regular, GraphicsUnit.Point);
            btnSaveProcessSetting.Location = new Point(703, 3);
            btnSaveProcessSetting.MinimumSize = new Size(1, 1);
            btnSaveProcessSetting.Name = "btnSaveProcessSetting";
            btnSaveProcessSetting.Rounded = false;
            btnSaveProcessSetting.Size = new Size(134, 38);
            btnSaveProcessSetting.TabIndex = 3;
            btnSaveProcessSetting.Text = "保存";
            btnSaveProcessSetting.TextColor = Color.FromArgb(243, 243, 243);
            btnSaveProcessSetting.Click += btnSaveProcessSetting_Click;
            // 
            // btnAdd
            // 
            btnAdd.BorderColor = Color.FromArgb(220, 223, 230);
            btnAdd.ButtonType = ReaLTaiizor.Util.HopeButtonType.Primary;
            btnAdd.DangerColor = Color.FromArgb(245, 108, 108);
            btnAdd.DefaultColor = Color.FromArgb(255, 255, 255);
            btnAdd.Dock = DockStyle.Fill;
            btnAdd.Font = new Font("宋体", 12F, FontStyle.Regular, GraphicsUnit.Point);
            btnAdd.HoverTextColor = Color.FromArgb(48, 49, 51);
            btnAdd.InfoColor = Color.FromArgb(144, 147, 153);
            btnAdd.Location = new Point(563, 3);
            btnAdd.MinimumSize = new Size(1, 1);
            btnAdd.Name = "btnAdd";
            btnAdd.PrimaryColor = Color.FromArgb(64, 158, 255);
            btnAdd.Size = new Size(134, 38);
            btnAdd.SuccessColor = Color.FromArgb(103, 194, 58);
            btnAdd.TabIndex = 4;
            btnAdd.Text = "添加";
            btnAdd.TextColor = Color.White;
            btnAdd.WarningColor = Color.FromArgb(230, 162, 60);
            btnAdd.Click += btnAdd_Click;
            // 
            // grpSetting
            // 
            grpSetting.BorderColor = Color.DodgerBlue;
            grpSetting.BorderWidth = 1;
            grpSetting.Controls.Add(tableLayoutPanel2);
            grpSetting.Dock = DockStyle.Fill;
            grpSetting.Location = new Point(0, 0);
            grpSetting.Name = "grpSetting";
            grpSetting.ShowText = true;
            grpSetting.Size = new Size(852, 262);
            grpSetting.TabIndex = 5;
            grpSetting.TabStop = false;
            grpSetting.Text = "通讯触发流程设置";
            grpSetting.TextColor = Color.DodgerBlue;
            // 
            // grpProcess
            // 
            grpProcess.BorderColor = Color.DodgerBlue;
            grpProcess.BorderWidth = 1;
            grpProcess.Controls.Add(tableLayoutPanel1);
            grpProcess.Dock = DockStyle.Fill;
            grpProcess.Location = new Point(0, 0);
            grpProcess.Name = "grpProcess";
            grpProcess.ShowText = true;
            grpProcess.Size = new Size(852, 266);
            grpProcess.TabIndex = 5;
            grpProcess.TabStop = false;
            grpProcess.Text = "流程设置";
            grpProcess.TextColor = Color.DodgerBlue;
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.ColumnCount = 1;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Controls.Add(uiFlowLayoutPanel1, 0, 0);
            tableLayoutPanel1.Controls.Add(tableLayoutPanel5, 0, 1);
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Location = new Point(3, 19);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            tableLayoutPanel1.Size = new Size(846, 244);
            tableLayoutPanel1.TabIndex = 3;
            // 
            // uiFlowLayoutPanel1
            // 
            uiFlowLayoutPanel1.AutoScroll = true;
            uiFlowLayoutPanel1.BackColor = SystemColors.ActiveCaption;
            uiFlowLayoutPanel1.Dock = DockStyle.Fill;
            uiFlowLayoutPanel1.Font = new Font("宋体", 12F, FontStyle.Regular, GraphicsUnit.Point);
            uiFlowLayoutPanel1.Location = new Point(4, 5);
            uiFlowLayoutPanel1.Margin = new Padding(4, 5, 4, 5);
            uiFlowLayoutPanel1.MinimumSize = new Size(1, 1);
            uiFlowLayoutPanel1.Name = "uiFlowLayoutPanel1";
            uiFlowLayoutPanel1.Padding = new Padding(2);
            uiFlowLayoutPanel1.Size = new Size(838, 184);
            uiFlowLayoutPanel1.TabIndex = 11;
            uiFlowLayoutPanel1.Text = "`";
            // 
            // tableLayoutPanel5
            // 
            tableLayoutPanel5.ColumnCount = 6;
            tableLayoutPanel5.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.666666F));
            tableLayoutPanel5.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.666666F));
            tableLayoutPanel5.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.666666F));
            tableLayoutPanel5.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.666666F));
            tableLayoutPanel5.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.666666F));
            tableLayoutPanel5.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.666666F));
            tableLayoutPanel5.Controls.Add(btnAddProcess, 0, 0);
            tableLayoutPanel5.Dock = DockStyle.Fill;
            tableLayoutPanel5.Location = new Point(3, 197);
            tableLayoutPanel5.Name = "tableLayoutPanel5";
            tableLayoutPanel5.RowCount = 1;
            tableLayoutPanel5.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel5.Size = new Size(840, 44);
            tableLayoutPanel5.TabIndex = 1;
            // 
            // btnAddProcess
            // 
            btnAddProcess.BorderColor = Color.FromArgb(220, 223, 230);
            btnAddProcess.ButtonType = ReaLTaiizor.Util.HopeButtonType.Primary;
            btnAddProcess.DangerColor = Color.FromArgb(245, 108, 108);
            btnAddProcess.DefaultColor = Color.FromArgb(255, 255, 255);
            btnAddProcess.Dock = DockStyle.Fill;
            btnAddProcess.Font = new Font("宋体", 12F, FontStyle.Regular, GraphicsUnit.Point);
            btnAddProcess.HoverTextColor = Color.FromArgb(48, 49, 51);
            btnAddProcess.InfoColor = Color.FromArgb(144, 147, 153);
            btnAddProcess.Location = new Point(3, 3);
            btnAddProcess.MinimumSize = new Size(1, 1);
            btnAddProcess.Name = "btnAddProcess";
            btnAddProcess.PrimaryColor = Color.FromArgb(64, 158, 255);
            btnAddProcess.Size = new Size(134, 38);
            btnAddProcess.SuccessColor = Color.FromArgb(103, 194, 58);
            btnAddProcess.TabIndex = 4;
            btnAddProcess.Text = "新建流程";
            btnAddProcess.TextColor = Color.White;
            btnAddProcess.WarningColor = Color.FromArgb(230, 162, 60);
            btnAddProcess.Click += btnAddProcess_Click;
            // 
            // splitContainer1
            // 
            splitContainer1.Dock = DockStyle.Fill;
            splitContainer1.Location = new Point(3, 3);
            splitContainer1.Name = "splitContainer1";
            splitContainer1.Orientation = Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            splitContainer1.Panel1.Controls.Add(grpProcess);
            // 
            // splitContainer1.Panel2
            // 
            splitContainer1.Panel2.Controls.Add(grpSetting);
            splitContainer1.Size = new Size(852, 532);
            splitContainer1.SplitterDistance = 266;
            splitContainer1.TabIndex = 6;
            // 
            // poisonTabControl1
            // 
            poisonTabControl1.Controls.Add(pageProcesses);
            poisonTabControl1.Controls.Add(pageSetting);
            poisonTabControl1.Controls.Add(pageLayout);
            poisonTabControl1.Controls.Add(pageCsv);
            poisonTabControl1.Dock = DockStyle.Fill;
            poisonTabControl1.Location = new Point(0, 0);
            poisonTabControl1.Name = "poisonTabControl1";
            poisonTabControl1.Padding = new Point(6, 8);
            poisonTabControl1.SelectedIndex = 0;
            poisonTabControl1.Size = new Size(866, 580);
            poisonTabControl1.TabIndex = 7;
            poisonTabControl1.UseSelectable = true;
            // 
            // pageProcesses
            // 
            pageProcesses.Controls.Add(splitContainer1);
            pageProcesses.Location = new Point(4, 38);
            pageProcesses.Name = "pageProcesses";
            pageProcesses.Padding = new Padding(3);
            pageProcesses.Size = new Size(858, 538);
            pageProcesses.TabIndex = 0;
            pageProcesses.Text = "流程设置";
            pageProcesses.UseVisualStyleBackColor = true;
            // 
            // pageSetting
            // 
            pageSetting.Location = new Point(4, 36);
            pageSetting.Name = "pageSetting";
            pageSetting.Padding = new Padding(3);
            pageSetting.Size = new Size(858, 540);
            pageSetting.TabIndex = 1;
            pageSetting.Text = "运行设置";
            pageSetting.UseVisualStyleBackColor = true;
            // 
            // pageLayout
            // 
            pageLayout.Location = new Point(4, 36);
            pageLayout.Name = "pageLayout";
            pageLayout.Size = new Size(858, 540);
            pageLayout.TabIndex = 2;
            pageLayout.Text = "流程布局";
            // 
            // pageCsv
            // 
            pageCsv.Location = new Point(4, 38);
            pageCsv.Name = "pageCsv";
            pageCsv.Padding = new Padding(3);
            pageCsv.Size = new Size(858, 538);
            pageCsv.TabIndex = 3;
            pageCsv.Text = "流程表格";
            pageCsv.UseVisualStyleBackColor = true;
            // 
            // SettingEditPage
            // 
            Controls.Add(poisonTabControl1);
            Name = "SettingEditPage";
            Size = new Size(866, 580);
            Paint += SettingEditPage_Paint;
            ((System.ComponentModel.ISupportInitialize)dataGridView).EndInit();
            tableLayoutPanel2.ResumeLayout(false);
            tableLayoutPanel3.ResumeLayout(false);
            grpSetting.ResumeLayout(false);
            grpSetting.PerformLayout();
            grpProcess.ResumeLayout(false);
            grpProcess.PerformLayout();
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel5.ResumeLayout(false);
            splitContainer1.Panel1.ResumeLayout(false);
            splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)splitContainer1).EndInit();
            splitContainer1.ResumeLayout(false);
            poisonTabControl1.ResumeLayout(false);
            pageProcesses.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion

        private TableLayoutPanel tableLayoutPanel2;
        private TableLayoutPanel tableLayoutPanel3;
        private ReaLTaiizor.Controls.ForeverButton btnSaveProcessSetting;
        private ReaLTaiizor.Controls.HopeButton btnAdd;
        private DataGridView dataGridView;
        private FlowLayoutPanel uiFlowLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel5;
        private ReaLTaiizor.Controls.HopeButton btnAddProcess;
        private ReaLTaiizor.Controls.ParrotGroupBox grpSetting;
        private ReaLTaiizor.Controls.ParrotGroupBox grpProcess;
        private SplitContainer splitContainer1;
        private ReaLTaiizor.Controls.PoisonTabControl poisonTabControl1;
        private TabPage pageProcesses;
        private TabPage pageLayout;
        private TabPage pageSetting;
        private TabPage pageCsv;
    }
}
