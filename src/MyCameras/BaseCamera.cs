using HalconDotNet;

namespace MyCameras
{
    /// <summary>
    /// A camera of the station, named by its device. A frame taken by the hardware trigger is
    /// raised with the camera's name.
    /// </summary>
    public abstract class BaseCamera
    {
        public string Name;
        public string Msg = string.Empty;
        public event Action<string, HObject> ImageTriggered;

        protected BaseCamera(string name)
        {
            Name = name;
        }

        /// <summary>
        /// False with the reason in Msg when the camera cannot be opened.
        /// </summary>
        public abstract bool Open();
        public abstract void Close();
        /// <summary>
        /// False with the reason in Msg when no frame comes.
        /// </summary>
        public abstract bool Grab(out HObject image);

        protected void OnImageTriggered(HObject image) => ImageTriggered?.Invoke(Name, image);
    }
}
