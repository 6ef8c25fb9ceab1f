namespace MyControls.Forms
{
    /// <summary>
    /// Asks for a new name. bRename is true only when 确定 was clicked with a name given;
    /// strOriName keeps the name the dialog opened with.
    /// </summary>
    public class RenameForm : Form
    {
        public bool bRename = false;
        public string strOriName;
        public string strNewName = string.Empty;
        private readonly TextBox txtName = new TextBox();

        /// <param name="showOriName">Start with the original name in the box.</param>
        public RenameForm(string name, bool showOriName)
        {
            strOriName = name;
            Text = "重命名";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(320, 110);
            var label = new Label { Text = "名称", Location = new Point(15, 22), AutoSize = true };
            txtName.Location = new Point(70, 18);
            txtName.Width = 230;
            txtName.Text = showOriName ? name : string.Empty;
            var btnOK = new Button { Text = "确定", Location = new Point(120, 65), DialogResult = DialogResult.None };
            var btnCancel = new Button { Text = "取消", Location = new Point(215, 65), DialogResult = DialogResult.Cancel };
            btnOK.Click += (s, e) =>
            {
                if (string.IsNullOrWhiteSpace(txtName.Text)) return;
                strNewName = txtName.Text.Trim();
                bRename = true;
                Close();
            };
            Controls.AddRange(new Control[] { label, txtName, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }
    }
}
