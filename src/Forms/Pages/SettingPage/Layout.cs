namespace MyVision.Forms.Pages.SettingPage
{
    /// <summary>
    /// One picture of 主界面: the flow, the step whose image is shown (InputImage), the steps
    /// whose records are drawn over it (RecordImage, ";"-separated), and where result images are
    /// saved, named from SaveImageHead with each "{map}" replaced by that output.
    /// </summary>
    public class Layout
    {
        public string Title { get; set; } = string.Empty;
        public string ProcessName { get; set; } = string.Empty;
        public string InputImage { get; set; } = string.Empty;
        public string RecordImage { get; set; } = string.Empty;
        public string SaveImageDir { get; set; } = string.Empty;
        public string SaveImageHead { get; set; } = string.Empty;
    }
}
