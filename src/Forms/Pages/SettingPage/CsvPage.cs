namespace MyVision.Forms.Pages.SettingPage
{
    // TODO(issue 8)
    public class CsvPage : UserControl
    {
    }
}
