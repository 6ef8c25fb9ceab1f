/*
 * Shows one layout's picture as a bold title strip above a Halcon image window. The caller sets
 * the caption through SetTitle and passes each image through ShowHoImage, which forwards it to the
 * window.
 */
using HalconDotNet;
using MyControls;
using MyVision.Forms.Pages.SettingPage;

namespace MyVision.Forms.Pages
{
    /// <summary>
    /// One layout's picture on 主界面: its title above the flow's result image.
    /// </summary>
    public class ProcessControl : UserControl
    {
        private readonly Label lblTitle = new Label();
        private readonly UserHSmartWindowControl window = new UserHSmartWindowControl();

        public ProcessControl(Layout layout)
        {
            lblTitle.Dock = DockStyle.Top;
            lblTitle.Height = 24;
            lblTitle.TextAlign = ContentAlignment.MiddleCenter;
            lblTitle.Font = new Font("宋体", 12F, FontStyle.Bold);
            lblTitle.BackColor = Color.DodgerBlue;
            lblTitle.ForeColor = Color.White;
            window.Dock = DockStyle.Fill;
            // The Fill window is added before the Top label because docking lays out the
            // last-added control first. That way the label takes its 24-pixel strip and the window
            // fills what is left.
            Controls.Add(window);
            Controls.Add(lblTitle);
            BorderStyle = BorderStyle.FixedSingle;
        }

        public void SetTitle(string title)
        {
            lblTitle.Text = title;
        }

        public void ShowHoImage(HObject image)
        {
            window.ShowHoImage(image, true);
        }
    }
}
