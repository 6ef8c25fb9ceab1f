namespace MyVision.Forms
{
    // TODO(issue 8): the main window.
    public class VisionForm : Form
    {
        public static bool SaveAllProcessSetting() => throw new NotImplementedException();
    }
}
