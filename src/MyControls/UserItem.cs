using MyControls.Events;

namespace MyControls
{
    /// <summary>
    /// A flow's tile: its name, a text such as the pass rate, and its state as the colour. The
    /// right-click menu holds the given items; the first two raise MenuItem1ClickedEvent and
    /// MenuItem2ClickedEvent with the tile's Name and Text.
    /// </summary>
    public class UserItem : UserControl
    {
        private State _state = State.Pass;
        public event MenuItemClickedEventHandler MenuItem1ClickedEvent;
        public event MenuItemClickedEventHandler MenuItem2ClickedEvent;

        public State state
        {
            get => _state;
            set
            {
                _state = value;
                Invalidate();
            }
        }

        public UserItem(string[] menuItems)
        {
            Size = new Size(150, 70);
            Margin = new Padding(6);
            DoubleBuffered = true;
            var menu = new ContextMenuStrip();
            for (int i = 0; i < menuItems.Length; i++)
            {
                int index = i;
                menu.Items.Add(menuItems[i], null, (s, e) =>
                {
                    if (index == 0) MenuItem1ClickedEvent?.Invoke(Name, Text);
                    else if (index == 1) MenuItem2ClickedEvent?.Invoke(Name, Text);
                });
            }
            ContextMenuStrip = menu;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            g.Clear(state == State.Pass ? Color.FromArgb(103, 194, 58) : Color.FromArgb(245, 108, 108));
            using (var font = new Font(Font.FontFamily, 11F, FontStyle.Bold))
                TextRenderer.DrawText(g, Name, font, new Rectangle(0, 0, Width, Height / 2), Color.White,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.Bottom);
            TextRenderer.DrawText(g, Text, Font, new Rectangle(0, Height / 2, Width, Height / 2), Color.White,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.Top);
        }
    }
}
