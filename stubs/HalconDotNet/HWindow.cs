// Stand-in for MVTec HALCON's HalconDotNet (not served): a graphics window drawn on a Bitmap canvas
// with GDI+, so that display, text and DumpWindowImage give real pixels.
namespace HalconDotNet
{
    public class HWindow
    {
        internal Bitmap canvas;
        internal RectangleF part;
        internal Color color = Color.White;
        internal float lineWidth = 1;
        internal Font font = new Font(FontFamily.GenericMonospace, 12);
        internal PointF textPosition;
        internal event Action Changed;

        public HWindow(int width, int height)
        {
            Resize(width, height);
        }

        internal void Resize(int width, int height)
        {
            lock (this)
            {
                var old = canvas;
                canvas = new Bitmap(Math.Max(width, 1), Math.Max(height, 1));
                using (var g = Graphics.FromImage(canvas))
                {
                    g.Clear(Color.Black);
                    if (old != null) g.DrawImageUnscaled(old, 0, 0);
                }
                old?.Dispose();
                part = new RectangleF(0, 0, canvas.Width, canvas.Height);
            }
            Changed?.Invoke();
        }

        /// <summary>
        /// Draws with a transform that maps the image part onto the whole window.
        /// </summary>
        internal void Draw(Action<Graphics> draw)
        {
            lock (this)
            {
                using (var g = Graphics.FromImage(canvas))
                {
                    g.ScaleTransform(canvas.Width / part.Width, canvas.Height / part.Height);
                    g.TranslateTransform(-part.X, -part.Y);
                    draw(g);
                }
            }
            Changed?.Invoke();
        }

        /// <summary>
        /// A copy of the canvas, for painting on screen or dumping.
        /// </summary>
        internal Bitmap Snapshot()
        {
            lock (this)
                return new Bitmap(canvas);
        }
    }
}
