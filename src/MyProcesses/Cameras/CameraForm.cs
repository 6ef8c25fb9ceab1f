/*
 * A small window for a camera step with three controls: a drop-down of the known cameras, a 取图
 * button that runs the step and shows the frame, and a 保存 button that writes the step to the
 * folder of path. Both buttons first copy the chosen camera name into the config they share with
 * the caller, so a test grab changes the step even if it is never saved.
 */
using HalconDotNet;
using MyCameras;
using MyControls;
using System.Collections.Concurrent;

namespace MyProcesses.Cameras
{
    /// <summary>
    /// Edits a 相机取图 step: choose the camera, grab a test image, save the step to path.
    /// </summary>
    public class CameraForm : Form
    {
        private readonly CameraConfig config;
        private readonly string path;
        private readonly ComboBox cmbCamera = new ComboBox();
        private readonly Label lblMsg = new Label();
        private readonly UserHSmartWindowControl imageControl = new UserHSmartWindowControl();

        public CameraForm(ConcurrentDictionary<string, BaseCamera> dicCameras, CameraConfig config, string path)
        {
            this.config = config;
            this.path = path;
            Text = "相机取图";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(800, 600);

            var top = new Panel { Dock = DockStyle.Top, Height = 40 };
            var label = new Label { Text = "相机", Location = new Point(10, 12), AutoSize = true };
            cmbCamera.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbCamera.Location = new Point(50, 8);
            cmbCamera.Width = 200;
            // Only names in the camera table can be chosen, and they are sorted with
            // NaturalStringComparer.
            cmbCamera.Items.AddRange(dicCameras.Keys.OrderBy(k => k, new NaturalStringComparer()).ToArray());
            cmbCamera.SelectedItem = config.strCameraName;
            // If the saved name is no longer in the table, nothing is selected, so the first
            // camera is taken instead. With no cameras the name becomes "" and Run reports it
            // missing.
            if (cmbCamera.SelectedIndex < 0 && cmbCamera.Items.Count > 0) cmbCamera.SelectedIndex = 0;
            var btnGrab = new Button { Text = "取图", Location = new Point(270, 7) };
            var btnSave = new Button { Text = "保存", Location = new Point(360, 7) };
            lblMsg.Location = new Point(450, 12);
            lblMsg.AutoSize = true;
            btnGrab.Click += (s, e) => Grab();
            btnSave.Click += (s, e) => Save();
            top.Controls.AddRange(new Control[] { label, cmbCamera, btnGrab, btnSave, lblMsg });

            imageControl.Dock = DockStyle.Fill;
            // The Fill control is added before the top panel so the panel is docked first and the
            // image gets only the space below it.
            Controls.Add(imageControl);
            Controls.Add(top);
        }

        private void Grab()
        {
            config.strCameraName = cmbCamera.SelectedItem as string ?? string.Empty;
            // The type test is needed because ShowHoImage takes an HObject.
            if (config.Run() && config.OutputImage is HObject image)
            {
                imageControl.ShowHoImage(image, true);
                lblMsg.ForeColor = Color.Green;
                lblMsg.Text = "取图成功";
            }
            else
            {
                lblMsg.ForeColor = Color.Red;
                lblMsg.Text = config.Msg;
            }
        }

        private void Save()
        {
            config.strCameraName = cmbCamera.SelectedItem as string ?? string.Empty;
            // Only the folder of path is used; the file name comes from strProcessName.
            bool saved = config.Save(Path.GetDirectoryName(path));
            lblMsg.ForeColor = saved ? Color.Green : Color.Red;
            lblMsg.Text = saved ? "保存成功" : "保存失败," + config.Msg;
        }
    }
}
