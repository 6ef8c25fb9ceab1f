// Stand-in for the ReaLTaiizor UI library (not served): ordinary WinForms controls with the
// properties that our designers set. Customization is kept as given and never decoded.
namespace ReaLTaiizor.Util
{
    public enum HopeButtonType
    {
        Primary,
        Success,
        Danger
    }
}

namespace ReaLTaiizor.Forms
{
    public class MaterialForm : Form
    {
    }
}

namespace ReaLTaiizor.Controls
{
    using ReaLTaiizor.Util;

    public class AirButton : Button
    {
        public string Customization { get; set; }
        public bool NoRounding { get; set; }
        public bool Transparent { get; set; }
    }

    /// <summary>
    /// Shows the colour of its ButtonType, e.g. SuccessColor for Success.
    /// </summary>
    public class HopeButton : Button
    {
        private HopeButtonType buttonType;
        public Color BorderColor { get; set; }
        public Color DangerColor { get; set; }
        public Color DefaultColor { get; set; }
        public Color HoverTextColor { get; set; }
        public Color InfoColor { get; set; }
        public Color PrimaryColor { get; set; }
        public Color SuccessColor { get; set; }
        public Color WarningColor { get; set; }
        public Color TextColor { get => ForeColor; set => ForeColor = value; }

        public HopeButtonType ButtonType
        {
            get => buttonType;
            set
            {
                buttonType = value;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            BackColor = buttonType switch
            {
                HopeButtonType.Success => SuccessColor,
                HopeButtonType.Danger => DangerColor,
                _ => PrimaryColor
            };
            base.OnPaint(e);
        }
    }

    public class ForeverButton : Button
    {
        public Color BaseColor { get => BackColor; set => BackColor = value; }
        public bool Rounded { get; set; }
        public Color TextColor { get => ForeColor; set => ForeColor = value; }
    }

    public class ParrotGroupBox : GroupBox
    {
        public Color BorderColor { get; set; }
        public int BorderWidth { get; set; }
        public bool ShowText { get; set; }
        public Color TextColor { get => ForeColor; set => ForeColor = value; }
    }

    public class PoisonTabControl : TabControl
    {
        public bool UseSelectable { get; set; }
    }
}
