using MyCameras;
using System.Collections.Concurrent;

namespace MyProcesses.Cameras
{
    // TODO(issue 7): the 相机取图 step.
    public class CameraConfig : IProcess
    {
        public CameraConfig(ConcurrentDictionary<string, BaseCamera> dicCameras)
        {
        }

        public override bool Run() => throw new NotImplementedException();
    }
}
