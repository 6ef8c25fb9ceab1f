// Stand-in for MVTec HALCON's HalconDotNet (not served): the operators that our own display and
// image code calls, done with GDI+. No vision operators.
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace HalconDotNet
{
    public static class HOperatorSet
    {
        public static void GetImageSize(HObject image, out HTuple width, out HTuple height)
        {
            if (image == null || !image.IsInitialized()) throw new ArgumentException("image is not initialized");
            lock (image.image)
            {
                width = new HTuple(image.image.Width);
                height = new HTuple(image.image.Height);
            }
        }

        public static void SetLineWidth(HWindow window, double width) => window.lineWidth = (float)width;

        /// <summary>
        /// Takes the colour names HALCON uses, e.g. "green" or "forest green".
        /// </summary>
        public static void SetColor(HWindow window, string color)
        {
            var c = Color.FromName(color.Replace(" ", ""));
            if (!c.IsKnownColor) throw new ArgumentException("unknown color " + color);
            window.color = c;
        }

        public static void ClearWindow(HWindow window)
        {
            lock (window)
                using (var g = Graphics.FromImage(window.canvas))
                    g.Clear(Color.Black);
        }

        /// <summary>
        /// The image part shown in the window, as first and last row and column.
        /// </summary>
        public static void SetPart(HWindow window, int row1, int column1, int row2, int column2)
        {
            window.part = new RectangleF(column1, row1, column2 - column1 + 1, row2 - row1 + 1);
        }

        public static void DispObj(HObject obj, HWindow window)
        {
            if (obj == null || !obj.IsInitialized()) throw new ArgumentException("object is not initialized");
            lock (obj.image)
                window.Draw(g =>
                {
                    g.InterpolationMode = InterpolationMode.NearestNeighbor;
                    g.PixelOffsetMode = PixelOffsetMode.Half;
                    g.DrawImage(obj.image, 0, 0, obj.image.Width, obj.image.Height);
                });
        }

        /// <summary>
        /// Font as "Family-Style-Size", e.g. "Courier New-Bold-20"; the size is in window pixels.
        /// </summary>
        public static void SetFont(HWindow window, string font)
        {
            var parts = font.Split('-');
            var style = FontStyle.Regular;
            if (font.Contains("Bold")) style |= FontStyle.Bold;
            if (font.Contains("Italic")) style |= FontStyle.Italic;
            window.font = new Font(parts[0], float.Parse(parts[parts.Length - 1]), style, GraphicsUnit.Pixel);
        }

        public static void SetTposition(HWindow window, int row, int column) => window.textPosition = new PointF(column, row);

        /// <summary>
        /// Writes at the text position and moves it to the next line.
        /// </summary>
        public static void WriteString(HWindow window, string text)
        {
            window.Draw(g =>
            {
                var scale = window.part.Height / window.canvas.Height;
                using (var font = new Font(window.font.FontFamily, window.font.Size * scale, window.font.Style, GraphicsUnit.Pixel))
                using (var brush = new SolidBrush(window.color))
                {
                    g.DrawString(text, font, brush, window.textPosition);
                    window.textPosition.Y += font.GetHeight(g);
                }
            });
        }

        public static void DumpWindowImage(out HObject image, HWindow window)
        {
            image = new HObject(window.Snapshot());
        }

        /// <summary>
        /// Builds an image from interleaved pixels: colorFormat "bgr" (3 bytes a pixel) or "gray"
        /// (1 byte), rows rowBytes apart.
        /// </summary>
        public static void GenImageInterleaved(out HObject image, IntPtr pixelPointer, string colorFormat, int width, int height, int rowBytes)
        {
            int channels = colorFormat == "bgr" ? 3 : colorFormat == "gray" ? 1 : throw new ArgumentException("unsupported color format " + colorFormat);
            var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            var src = new byte[width * channels];
            var dst = new byte[width * 3];
            for (int y = 0; y < height; y++)
            {
                Marshal.Copy(pixelPointer + y * rowBytes, src, 0, src.Length);
                for (int x = 0; x < width; x++)
                    for (int c = 0; c < 3; c++)
                        dst[x * 3 + c] = src[x * channels + (channels == 3 ? c : 0)];
                Marshal.Copy(dst, 0, data.Scan0 + y * data.Stride, dst.Length);
            }
            bitmap.UnlockBits(data);
            image = new HObject(bitmap);
        }

        /// <summary>
        /// Format "bmp", "png", "jpeg" or "tiff"; the extension is added when the name has none.
        /// </summary>
        public static void WriteImage(HObject image, string format, int fillColor, string fileName)
        {
            if (image == null || !image.IsInitialized()) throw new ArgumentException("image is not initialized");
            ImageFormat imageFormat = format switch
            {
                "bmp" => ImageFormat.Bmp,
                "png" => ImageFormat.Png,
                "jpeg" or "jpg" => ImageFormat.Jpeg,
                "tiff" => ImageFormat.Tiff,
                _ => throw new ArgumentException("unsupported format " + format)
            };
            if (string.IsNullOrEmpty(Path.GetExtension(fileName))) fileName += "." + format;
            lock (image.image)
                image.image.Save(fileName, imageFormat);
        }
    }
}
