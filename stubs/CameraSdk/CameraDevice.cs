// Stand-in for the camera vendor SDK (a device; no camera can be reached here). Each sub-folder of
// the folder named by the environment variable VISION_CAMERA_DIR is one camera, named by the folder.
// A grab returns the folder's image files (bmp, png, jpg) in turn by name, cycling; a file added to
// the folder while the camera is open fires the hardware-trigger callback with its image.
namespace CameraSdk
{
    public class CameraDevice
    {
        private static readonly string[] Extensions = { ".bmp", ".png", ".jpg", ".jpeg" };

        public string Name { get; }
        public bool IsOpen => watcher != null;
        /// <summary>
        /// Hardware trigger: called on an SDK thread with the new frame.
        /// </summary>
        public event Action<Bitmap> FrameTriggered;

        private readonly string folder;
        private FileSystemWatcher watcher;
        private int next;

        private CameraDevice(string folder)
        {
            this.folder = folder;
            Name = Path.GetFileName(folder);
        }

        /// <summary>
        /// The connected devices: none when VISION_CAMERA_DIR is unset or names no folder.
        /// </summary>
        public static CameraDevice[] EnumerateDevices()
        {
            string root = Environment.GetEnvironmentVariable("VISION_CAMERA_DIR");
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root)) return new CameraDevice[0];
            return Directory.GetDirectories(root).OrderBy(d => d, StringComparer.Ordinal).Select(d => new CameraDevice(d)).ToArray();
        }

        /// <exception cref="IOException">The device is gone.</exception>
        public void Open()
        {
            if (IsOpen) return;
            if (!Directory.Exists(folder)) throw new IOException($"device {Name} not found");
            watcher = new FileSystemWatcher(folder);
            watcher.Created += (s, e) => Trigger(e.FullPath);
            watcher.Renamed += (s, e) => Trigger(e.FullPath);
            watcher.EnableRaisingEvents = true;
        }

        public void Close()
        {
            watcher?.Dispose();
            watcher = null;
        }

        /// <exception cref="IOException">The device is closed or gone, or has no frame.</exception>
        public Bitmap Grab()
        {
            if (!IsOpen) throw new IOException($"device {Name} is not open");
            if (!Directory.Exists(folder)) throw new IOException($"device {Name} not found");
            var files = Directory.GetFiles(folder).Where(IsImage).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToArray();
            if (files.Length == 0) throw new IOException($"device {Name} has no frame");
            return ReadImage(files[next++ % files.Length]);
        }

        private static bool IsImage(string path) => Extensions.Contains(Path.GetExtension(path).ToLowerInvariant());

        private static Bitmap ReadImage(string path)
        {
            using (var stream = new MemoryStream(File.ReadAllBytes(path)))
            using (var image = Image.FromStream(stream))
                return new Bitmap(image);
        }

        /// <summary>
        /// A file being copied in may still be written or locked: it is read again for up to a
        /// second before the trigger is dropped.
        /// </summary>
        private void Trigger(string path)
        {
            if (!IsImage(path)) return;
            for (int i = 0; i < 20; i++)
            {
                Bitmap image;
                try
                {
                    image = ReadImage(path);
                }
                catch (Exception)
                {
                    Thread.Sleep(50);
                    continue;
                }
                FrameTriggered?.Invoke(image);
                return;
            }
        }
    }
}
