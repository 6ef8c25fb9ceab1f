// Stand-in for MVTec HALCON's HalconDotNet (not served): the window control. Its handle is created
// at once, so that Invoke works on it as on the real control; it paints its window's canvas.
namespace HalconDotNet
{
    public class HWindowControl : UserControl
    {
        public HWindow HalconWindow { get; }

        public HWindowControl()
        {
            HalconWindow = new HWindow(Width, Height);
            HalconWindow.Changed += () =>
            {
                if (!IsHandleCreated || IsDisposed) return;
                if (InvokeRequired) BeginInvoke(new Action(Invalidate));
                else Invalidate();
            };
            DoubleBuffered = true;
            CreateHandle();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (HalconWindow != null && (HalconWindow.canvas.Width != Width || HalconWindow.canvas.Height != Height))
                HalconWindow.Resize(Width, Height);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (var bitmap = HalconWindow.Snapshot())
                e.Graphics.DrawImageUnscaled(bitmap, 0, 0);
        }
    }
}
