namespace MyVision.Forms.Pages.SettingPage
{
    partial class LayoutSettingControl
    {
        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.ComboBox cmbInputImage;
        private System.Windows.Forms.TextBox txtSavePath;
        private System.Windows.Forms.CheckBox lblName;
        private System.Windows.Forms.ComboBox cmbProcess;
        private System.Windows.Forms.TextBox txtSaveNameHead;
        private System.Windows.Forms.TextBox txtRecord;

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary> 
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.lblName = new System.Windows.Forms.CheckBox();
            this.cmbInputImage = new System.Windows.Forms.ComboBox();
            this.cmbProcess = new System.Windows.Forms.ComboBox();
            this.txtSavePath = new System.Windows.Forms.TextBox();
            this.txtSaveNameHead = new System.Windows.Forms.TextBox();
            this.txtRecord = new System.Windows.Forms.TextBox();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 6;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 150F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 14.283702F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 14.283702F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 42.865185F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 14.283706F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 14.283702F));
            this.tableLayoutPanel1.Controls.Add(this.lblName, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.cmbInputImage, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.cmbProcess, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.txtSavePath, 4, 0);
            this.tableLayoutPanel1.Controls.Add(this.txtSaveNameHead, 5, 0);
            this.tableLayoutPanel1.Controls.Add(this.txtRecord, 3, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(807, 30);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblName.Location = new System.Drawing.Point(3, 3);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(144, 24);
            this.lblName.TabIndex = 6;
            this.lblName.Text = "名称";
            this.lblName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblName.UseVisualStyleBackColor = true;
            this.lblName.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lblName_MouseDown);
            // 
            // cmbInputImage
            // 
            this.cmbInputImage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cmbInputImage.FormattingEnabled = true;
            this.cmbInputImage.Location = new System.Drawing.Point(246, 3);
            this.cmbInputImage.Name = "cmbInputImage";
            this.cmbInputImage.Size = new System.Drawing.Size(87, 25);
            this.cmbInputImage.TabIndex = 0;
            // 
            // cmbProcess
            // 
            this.cmbProcess.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cmbProcess.FormattingEnabled = true;
            this.cmbProcess.Location = new System.Drawing.Point(153, 3);
            this.cmbProcess.Name = "cmbProcess";
            this.cmbProcess.Size = new System.Drawing.Size(87, 25);
            this.cmbProcess.TabIndex = 7;
            // 
            // txtSavePath
            // 
            this.txtSavePath.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtSavePath.Location = new System.Drawing.Point(620, 3);
            this.txtSavePath.Name = "txtSavePath";
            this.txtSavePath.Size = new System.Drawing.Size(87, 23);
            this.txtSavePath.TabIndex = 4;
            this.txtSavePath.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.txtSavePath_MouseDoubleClick);
            // 
            // txtSaveNameHead
            // 
            this.txtSaveNameHead.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtSaveNameHead.Location = new System.Drawing.Point(713, 3);
            this.txtSaveNameHead.Name = "txtSaveNameHead";
            this.txtSaveNameHead.Size = new System.Drawing.Size(91, 23);
            this.txtSaveNameHead.TabIndex = 8;
            this.txtSaveNameHead.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.txtSaveNameHead_MouseDoubleClick);
            // 
            // txtRecord
            // 
            this.txtRecord.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtRecord.Location = new System.Drawing.Point(339, 3);
            this.txtRecord.Name = "txtRecord";
            this.txtRecord.Size = new System.Drawing.Size(275, 23);
            this.txtRecord.TabIndex = 9;
            // 
            // LayoutSettingControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "LayoutSettingControl";
            this.Size = new System.Drawing.Size(807, 30);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
