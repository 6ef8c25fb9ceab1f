// Stand-in for MVTec HALCON's HalconDotNet (not served: it needs its native engine and a licence).
// Plain stand-in with no vision operators: an image object holds a Bitmap.
using System.Drawing.Imaging;

namespace HalconDotNet
{
    public class HObject : IDisposable
    {
        internal Bitmap image;

        public HObject()
        {
        }

        internal HObject(Bitmap image)
        {
            this.image = image;
        }

        public bool IsInitialized() => image != null;

        /// <summary>
        /// Only single images are held, so index 1 with any count copies the whole object.
        /// </summary>
        public HObject CopyObj(int index, int numObj)
        {
            if (image == null) return new HObject();
            lock (image)
                return new HObject(image.Clone(new Rectangle(0, 0, image.Width, image.Height), PixelFormat.Format24bppRgb));
        }

        public void Dispose()
        {
            image?.Dispose();
            image = null;
        }
    }
}
