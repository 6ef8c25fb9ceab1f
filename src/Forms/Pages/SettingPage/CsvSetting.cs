namespace MyVision.Forms.Pages.SettingPage
{
    /// <summary>
    /// The CSV columns of a flow: after the fixed ones, one per output map in Others.
    /// </summary>
    public class CsvSetting
    {
        public string ProcessName { get; set; } = string.Empty;
        public List<string> Others { get; set; } = new List<string>();
    }
}
