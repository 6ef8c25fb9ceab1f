namespace MyControls.Forms
{
    /// <summary>
    /// Shown when no dongle is found: 登录 asks for the soft dongle to be registered (IsLogin),
    /// 取消 leaves IsLogin false.
    /// </summary>
    public class LoginForm : Form
    {
        public bool IsLogin = false;

        public LoginForm()
        {
            Text = "登录";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(360, 120);
            var label = new Label { Text = "未检测到加密狗,请登录注册软加密狗", Location = new Point(20, 25), AutoSize = true };
            var btnLogin = new Button { Name = "btnLogin", Text = "登录", Location = new Point(160, 75) };
            var btnCancel = new Button { Name = "btnCancel", Text = "取消", Location = new Point(255, 75), DialogResult = DialogResult.Cancel };
            btnLogin.Click += (s, e) =>
            {
                IsLogin = true;
                Close();
            };
            Controls.AddRange(new Control[] { label, btnLogin, btnCancel });
            AcceptButton = btnLogin;
            CancelButton = btnCancel;
        }
    }
}
