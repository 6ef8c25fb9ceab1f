/*
 * Writes a temporary folder with one subfolder of image files per camera and points
 * VISION_CAMERA_DIR at it. It then opens every camera that SdkCamera.EnumerateCameras returns,
 * registers them in GlobalVar.dicCameras, and builds a flow of 开始 → 相机取图 → 结束 through the node
 * panel, keeping the grab step's CameraConfig. Each test picks a camera by name on that step, runs
 * the flow and reads the step's OutputImage back through Grabbed. xUnit makes a new instance for
 * each test, so the constructor and Dispose set up and tear down the cameras, folder and variable
 * around every test.
 */
using HalconDotNet;
using MyCameras;
using MyProcesses.Cameras;
using System.Drawing.Imaging;

namespace MyVision.Tests
{
    /// <summary>
    /// Two cameras of the SDK stand-in: 相机1 holds a 20x10 red png and a 30x15 blue bmp, 相机2 an
    /// 8x8 green png.
    /// </summary>
    public class CameraTests : IDisposable
    {
        /// <summary>
        /// Kept so that Dispose can put the variable back; it is null when the variable was unset,
        /// and setting null removes the variable again.
        /// </summary>
        private readonly string oldCameraDir = Environment.GetEnvironmentVariable("VISION_CAMERA_DIR");
        /// <summary>
        /// A new folder name for each test instance: Guid format "N" gives 32 hex digits with no
        /// hyphens.
        /// </summary>
        private readonly string cameraDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly ProcessRunBll bll;
        private readonly CameraConfig step;

        public CameraTests()
        {
            // The first test expects 相机1 to give a.png, then b.bmp, then a.png again.
            SaveImage(Path.Combine(cameraDir, "相机1", "a.png"), 20, 10, Color.Red);
            SaveImage(Path.Combine(cameraDir, "相机1", "b.bmp"), 30, 15, Color.Blue);
            SaveImage(Path.Combine(cameraDir, "相机2", "a.png"), 8, 8, Color.Lime);
            Environment.SetEnvironmentVariable("VISION_CAMERA_DIR", cameraDir);
            // A fresh application path for each instance, ending in a separator so that it can
            // serve as a prefix.
            GlobalVar.strApplicationPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            foreach (var camera in SdkCamera.EnumerateCameras())
            {
                // On failure the camera's own Msg becomes the assertion message.
                Assert.True(camera.Open(), camera.Msg);
                GlobalVar.dicCameras.TryAdd(camera.Name, camera);
            }

            // 开始 → 相机取图1 → 结束, as the flow page builds it.
            bll = new ProcessRunBll("流程1", GlobalVar.dicCameras, GlobalVar.dicCommunicators);
            Assert.True(bll.Load(out var msg), msg);
            // Must be hooked before the AddNode calls, because each step is created as its node is
            // added; without it, GetSteps()[grab.Text] would find nothing.
            bll.nodesControl.AddNodeAction += (name, kind) => bll.AddStep(bll.Name, name, ProcessRunBll.Node2ToolClassName(kind), "");
            var start = bll.nodesControl.AddNode("开始", new Point(10, 10));
            var grab = bll.nodesControl.AddNode("相机取图", new Point(10, 80));
            var end = bll.nodesControl.AddNode("结束", new Point(10, 150));
            bll.nodesControl.Connect(start.Text, "0", grab.Text);
            bll.nodesControl.Connect(grab.Text, "0", end.Text);
            // The grab node's text, such as 相机取图1, is the key of its step; the cast throws if that
            // step is not a CameraConfig.
            step = (CameraConfig)bll.GetSteps()[grab.Text];
        }

        public void Dispose()
        {
            foreach (var camera in GlobalVar.dicCameras.Values) camera.Close();
            // Empties the shared dictionary so that the next test's constructor registers only its
            // own cameras.
            GlobalVar.dicCameras.Items.Clear();
            Environment.SetEnvironmentVariable("VISION_CAMERA_DIR", oldCameraDir);
            // The recursive delete also removes out.bmp, which Grabbed writes into the root of
            // this folder.
            Directory.Delete(cameraDir, true);
        }

        private static void SaveImage(string path, int width, int height, Color color)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                // The whole bitmap gets one colour, so any pixel, including the centre one that
                // Grabbed reads, shows it.
                using (var g = Graphics.FromImage(bitmap)) g.Clear(color);
                // .bmp names are saved as BMP and every other name as PNG.
                bitmap.Save(path, path.EndsWith(".bmp") ? ImageFormat.Bmp : ImageFormat.Png);
            }
        }

        /// <summary>
        /// "width x height colour" of the step's output, the colour read at the image's centre.
        /// </summary>
        private string Grabbed()
        {
            // The cast throws if the step holds no HObject.
            var image = (HObject)step.OutputImage;
            HOperatorSet.GetImageSize(image, out HTuple width, out HTuple height);
            string file = Path.Combine(cameraDir, "out.bmp");
            // The image is written to the folder's root, outside both camera subfolders.
            HOperatorSet.WriteImage(image, "bmp", 0, file);
            // A Bitmap opened from a file keeps that file locked until it is disposed; the using
            // block releases it so the next call can overwrite out.bmp.
            using (var bitmap = new Bitmap(file))
                return $"{width.I}x{height.I} {bitmap.GetPixel(width.I / 2, height.I / 2).ToArgb():X}";
        }

        [Fact]
        public void Run_GrabsTheChosenCameraImagesInTurn()
        {
            // The keys are sorted because the dictionary's order is not relied on.
            Assert.Equal(new[] { "相机1", "相机2" }, GlobalVar.dicCameras.Keys.OrderBy(k => k));
            step.strCameraName = "相机1";

            var grabbed = new List<string>();
            for (int i = 0; i < 3; i++)
            {
                Assert.True(bll.Run(), bll.Msg);
                grabbed.Add(Grabbed());
            }

            // Three runs go through 相机1's two files in turn and then wrap back to the first.
            Assert.Equal(new[] { "20x10 FFFF0000", "30x15 FF0000FF", "20x10 FFFF0000" }, grabbed);
        }

        [Fact]
        public void Run_FailsWithAMessage_WhenTheCameraIsUnknownOrGone()
        {
            step.strCameraName = "相机3";
            Assert.False(bll.Run());
            Assert.Contains("[相机取图1]相机[相机3]不存在", bll.Msg);

            step.strCameraName = "相机2";
            Assert.True(bll.Run(), bll.Msg);
            // The grab has just succeeded, so the next failure comes from the missing folder and
            // not from the name.
            Directory.Delete(Path.Combine(cameraDir, "相机2"), true);
            Assert.False(bll.Run());
            Assert.Contains("[相机取图1]相机[相机2]取图失败,原因是", bll.Msg);
            // After a failed grab the step is expected to hold no image, not the one from the
            // previous run.
            Assert.Null(step.OutputImage);
        }

        [Fact]
        public void FileDroppedIntoTheFolder_TriggersTheCamera_AndTheNextGrabTakesIt()
        {
            step.strCameraName = "相机2";
            var triggered = new ManualResetEventSlim();
            string name = null;
            // The handler runs on another thread; setting the event wakes the Wait below.
            GlobalVar.dicCameras["相机2"].ImageTriggered += (camera, image) => { name = camera; triggered.Set(); };

            SaveImage(Path.Combine(cameraDir, "相机2", "b.png"), 12, 6, Color.Yellow);

            Assert.True(triggered.Wait(10000), "no trigger");
            Assert.Equal("相机2", name);
            Assert.True(bll.Run(), bll.Msg);
            // The dropped 12x6 yellow file is taken first, and the next grab is back to the 8x8
            // green a.png.
            Assert.Equal("12x6 FFFFFF00", Grabbed());
            Assert.True(bll.Run(), bll.Msg);
            Assert.Equal("8x8 FF00FF00", Grabbed());
        }
    }
}
