using CameraSdk;
using HalconDotNet;
using MyProcesses.Alogrithms;

namespace MyCameras
{
    /// <summary>
    /// A camera of the vendor SDK. A hardware-triggered frame is raised through ImageTriggered and
    /// kept: the next Grab returns that frame once, so the flow the trigger starts works on the
    /// frame that triggered it.
    /// </summary>
    public class SdkCamera : BaseCamera
    {
        private readonly CameraDevice device;
        private readonly object triggeredLock = new object();
        private HObject triggeredImage;

        private SdkCamera(CameraDevice device) : base(device.Name)
        {
            this.device = device;
            device.FrameTriggered += Device_FrameTriggered;
        }

        /// <summary>
        /// The SDK's connected devices as cameras, not yet opened.
        /// </summary>
        public static List<BaseCamera> EnumerateCameras() => CameraDevice.EnumerateDevices().Select(d => (BaseCamera)new SdkCamera(d)).ToList();

        public override bool Open()
        {
            try
            {
                device.Open();
                Msg = string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                Msg = "打开相机失败," + ex.Message;
                return false;
            }
        }

        public override void Close()
        {
            device.Close();
        }

        public override bool Grab(out HObject image)
        {
            lock (triggeredLock)
            {
                if (triggeredImage != null)
                {
                    image = triggeredImage;
                    triggeredImage = null;
                    return true;
                }
            }
            image = null;
            try
            {
                using (var bitmap = device.Grab())
                    TAlgorithm.Bitmap2HObject(bitmap, out image);
                Msg = string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                Msg = ex.Message;
                return false;
            }
        }

        private void Device_FrameTriggered(Bitmap bitmap)
        {
            HObject image;
            using (bitmap)
                TAlgorithm.Bitmap2HObject(bitmap, out image);
            lock (triggeredLock)
            {
                triggeredImage?.Dispose();
                triggeredImage = image.CopyObj(1, -1);
            }
            OnImageTriggered(image);
        }
    }
}
