namespace MyVision.Forms.Pages.SettingPage
{
    // TODO(issue 8)
    public class RunSettingPage : UserControl
    {
        public void LoadFromJson(string path) => throw new NotImplementedException();
    }
}
