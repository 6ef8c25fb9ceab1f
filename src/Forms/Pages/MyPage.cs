/*
 * Tab page hosting one UserControl docked to fill it. The parameterless constructor adds a new
 * empty control; the other hosts the given control and copies its Name and Text onto the page.
 */
using System.Windows.Forms;

namespace MyVision.Forms.Pages
{
    public class MyPage : TabPage
    {
        public UserControl UserControl;

        public MyPage()
        {
            UserControl = new UserControl();
            UserControl.Dock = DockStyle.Fill;
            this.Name = "UserControl";
            this.Text = "用户控件";
            this.Controls.Add(UserControl);
        }
        public MyPage(UserControl _userControl)
        {
            UserControl = _userControl;
            UserControl.Dock = DockStyle.Fill;
            this.Name = _userControl.Name;
            this.Text = _userControl.Text;
            this.Controls.Add(UserControl);
        }
    }
}
