using HalconDotNet;
using MyVision.Forms.Pages.SettingPage;

namespace MyVision.Forms.Pages
{
    // TODO(issue 8): one layout's picture on 主界面.
    public class ProcessControl : UserControl
    {
        public ProcessControl(Layout layout)
        {
        }

        public void SetTitle(string title) => throw new NotImplementedException();
        public void ShowHoImage(HObject image) => throw new NotImplementedException();
    }
}
