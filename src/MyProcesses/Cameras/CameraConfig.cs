/*
 * Grabs one frame for a flow step from a camera looked up by name in a shared camera table; when
 * it fails, Msg names the camera and the cause.
 */
using HalconDotNet;
using MyCameras;
using Newtonsoft.Json;
using System.Collections.Concurrent;

namespace MyProcesses.Cameras
{
    /// <summary>
    /// The 相机取图 step: grabs a frame from the camera named strCameraName into OutputImage.
    /// </summary>
    public class CameraConfig : IProcess
    {
        public string strCameraName = string.Empty;
        /// <summary>
        /// Not in the JSON, so a step read back by Load keeps the table its constructor got.
        /// </summary>
        [JsonIgnore] public ConcurrentDictionary<string, BaseCamera> dicCameras;

        public CameraConfig(ConcurrentDictionary<string, BaseCamera> dicCameras)
        {
            this.dicCameras = dicCameras;
        }

        public override bool Run()
        {
            Msg = string.Empty;
            Result = false;
            OutputImage = null;
            // A null name is looked up as "", since ConcurrentDictionary rejects null keys; a null
            // entry counts as missing.
            if (dicCameras == null || !dicCameras.TryGetValue(strCameraName ?? string.Empty, out var camera) || camera == null)
            {
                Msg = $"相机[{strCameraName}]不存在";
                return false;
            }
            if (!camera.Grab(out HObject image))
            {
                Msg = $"相机[{strCameraName}]取图失败,原因是{camera.Msg}";
                return false;
            }
            OutputImage = image;
            Result = true;
            return true;
        }
    }
}
