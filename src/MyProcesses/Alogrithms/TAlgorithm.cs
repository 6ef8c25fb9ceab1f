using HalconDotNet;
using OpenCvSharp;
using System.Drawing.Imaging;

namespace MyProcesses.Alogrithms
{
    /// <summary>
    /// Display and conversion helpers over HOperatorSet.
    /// </summary>
    public static class TAlgorithm
    {
        /// <summary>
        /// font "mono", "sans" or "serif"; bold and slant "true" or "false"; size in pixels.
        /// </summary>
        public static void set_display_font(HWindow hv_WindowHandle, int size, string font, string bold, string slant)
        {
            string family = font switch
            {
                "mono" => "Courier New",
                "serif" => "Times New Roman",
                _ => "Arial"
            };
            string style = (bold == "true" ? "Bold" : "") + (slant == "true" ? "Italic" : "");
            HOperatorSet.SetFont(hv_WindowHandle, $"{family}-{(style == "" ? "Normal" : style)}-{size}");
        }

        public static void Bitmap2HObject(Bitmap bitmap, out HObject image)
        {
            var rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            var data = bitmap.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                HOperatorSet.GenImageInterleaved(out image, data.Scan0, "bgr", bitmap.Width, bitmap.Height, data.Stride);
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }

        /// <summary>
        /// Takes 8-bit Mats with one channel (gray) or three (BGR).
        /// </summary>
        public static void Mat2HObject(Mat mat, out HObject image)
        {
            string format = mat.Channels() == 1 ? "gray" : "bgr";
            HOperatorSet.GenImageInterleaved(out image, mat.Data, format, mat.Width, mat.Height, (int)mat.Step());
        }

        /// <summary>
        /// Shows the whole image in the window.
        /// </summary>
        public static void DispImage(HObject image, HWindow window)
        {
            HOperatorSet.GetImageSize(image, out HTuple width, out HTuple height);
            HOperatorSet.SetPart(window, 0, 0, height - 1, width - 1);
            HOperatorSet.DispObj(image, window);
        }

        /// <summary>
        /// Writes each line of the message from (row, column) of the image down.
        /// </summary>
        public static void DispMsg(string msg, HWindow window, string color, int row, int column)
        {
            HOperatorSet.SetColor(window, color);
            HOperatorSet.SetTposition(window, row, column);
            foreach (var line in (msg ?? string.Empty).Split('\n'))
                HOperatorSet.WriteString(window, line.TrimEnd('\r'));
        }
    }
}
