using MyCameras;
using System.Collections.Concurrent;

namespace MyProcesses.Cameras
{
    // TODO(issue 7): choose the camera, grab a test image, save.
    public class CameraForm : Form
    {
        public CameraForm(ConcurrentDictionary<string, BaseCamera> dicCameras, CameraConfig config, string path)
        {
        }
    }
}
