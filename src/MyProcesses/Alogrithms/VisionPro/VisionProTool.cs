using Cognex.VisionPro;
using Cognex.VisionPro.ToolBlock;
using HalconDotNet;
using OpenCvSharp;

namespace MyProcesses.Alogrithms.VisionPro
{
    /// <summary>
    /// The VisionPro_Tool step: a VisionPro tool block kept in "&lt;step&gt;.vpp" beside the step's
    /// JSON. Run hands the input image to the block's "InputImage" input, then takes its image
    /// output as OutputImage and every other output into Params.Outputs; its Record shows those
    /// outputs as text.
    /// </summary>
    public class VisionProTool : IProcess
    {
        private CogToolBlock toolBlock = new CogToolBlock();
        private Form editForm;

        /// <summary>
        /// Reads the JSON and the block beside it; a missing .vpp gives a new empty block. A step
        /// that already has a name keeps it (ProcessRunBll renames the step before it reloads it
        /// from the moved files, whose JSON still holds the old name).
        /// </summary>
        public override bool Load(string jsonPath)
        {
            string name = strProcessName;
            bool ret = base.Load(jsonPath);
            if (!string.IsNullOrEmpty(name)) strProcessName = name;
            try
            {
                string vppPath = Path.ChangeExtension(jsonPath, ".vpp");
                toolBlock = File.Exists(vppPath) ? (CogToolBlock)CogSerializer.LoadObjectFromFile(vppPath) : new CogToolBlock();
                CopyOutputs();
                return ret;
            }
            catch (Exception ex)
            {
                Msg = "加载VisionPro工具失败:" + ex.Message;
                return false;
            }
        }

        public override bool Save(string folder)
        {
            if (!base.Save(folder)) return false;
            try
            {
                CogSerializer.SaveObjectToFile(toolBlock, folder + @"\" + strProcessName + ".vpp");
                return true;
            }
            catch (Exception ex)
            {
                Msg = "保存VisionPro工具失败:" + ex.Message;
                return false;
            }
        }

        public override bool Run()
        {
            Msg = string.Empty;
            try
            {
                var bitmap = ToBitmap(InputImage);
                int height = bitmap?.Height ?? 0;
                toolBlock.Inputs["InputImage"].Value = bitmap == null ? null : new CogImage24PlanarColor(bitmap);
                if (!ReferenceEquals(bitmap, InputImage)) bitmap?.Dispose();
                toolBlock.Run();
                if (toolBlock.RunStatus.Result != CogToolResultConstants.Accept)
                {
                    Result = false;
                    Msg = "VisionPro运行失败:" + toolBlock.RunStatus.Message;
                    return false;
                }
                CopyOutputs();
                // The record shows the outputs under the flow's message line.
                Record = new ObjectRecord();
                Record.AddMessage(string.Join("\n", Params.Outputs.Select(o => o.Name + ":" + ProcessParams.ConvertToString(o.Value))), "yellow", height / 10, 0);
                Result = true;
            }
            catch (Exception ex)
            {
                Result = false;
                Msg = "VisionPro运行失败:" + ex.Message;
            }
            return Result;
        }

        /// <summary>
        /// The block's image output becomes OutputImage (a Bitmap); the other outputs are copied by
        /// name into Params.Outputs.
        /// </summary>
        private void CopyOutputs()
        {
            foreach (var terminal in toolBlock.Outputs)
            {
                if (terminal.Value is ICogImage image) OutputImage = image.ToBitmap();
                else if (terminal.Name != "OutputImage") Params.Outputs[terminal.Name] = terminal.Value;
            }
        }

        /// <summary>
        /// An HObject is written to a temporary bitmap file and read back, a Mat is encoded in
        /// memory; anything else gives null.
        /// </summary>
        private static Bitmap ToBitmap(object image)
        {
            switch (image)
            {
                case Bitmap bitmap:
                    return bitmap;
                case HObject hobj when hobj.IsInitialized():
                    string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bmp");
                    try
                    {
                        HOperatorSet.WriteImage(hobj, "bmp", 0, file);
                        using (var read = new Bitmap(file))
                            return new Bitmap(read);
                    }
                    finally
                    {
                        File.Delete(file);
                    }
                case Mat mat when !mat.Empty():
                    Cv2.ImEncode(".bmp", mat, out byte[] buffer);
                    using (var stream = new MemoryStream(buffer))
                    using (var read = new Bitmap(stream))
                        return new Bitmap(read);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Opens the block's edit window without blocking; a window already open is brought to
        /// the front.
        /// </summary>
        public void Show()
        {
            if (editForm == null || editForm.IsDisposed)
            {
                editForm = new Form { Text = strProcessName, Size = new System.Drawing.Size(600, 400) };
                editForm.Controls.Add(new CogToolBlockEditV2 { Dock = DockStyle.Fill, Subject = toolBlock });
            }
            editForm.Show();
            editForm.Activate();
        }

        public void Close()
        {
            if (editForm != null && !editForm.IsDisposed) editForm.Close();
            editForm = null;
        }
    }
}
