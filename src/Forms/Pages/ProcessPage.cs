/*
 * A WinForms user control for viewing, editing and running one vision process held by a
 * ProcessRunBll. The left split pane shows the process's latest Halcon image, the right pane hosts
 * the process's node graph control in a scrolling panel, and a button runs the process. The
 * constructor wires the node control's add, copy, rename, in/out, delete, edit and branch actions
 * to handlers here. Each handler looks the step up by name in GetSteps(), changes the step's files
 * under GlobalVar.allProcessPath plus the process name, and then updates the process object.
 * Messages go out through the LogInfo callback.
 */
using MyControls;
using MyProcesses;
using MyProcesses.Alogrithms.VisionPro;
using MyProcesses.Cameras;
using MyProcesses.Communicators;
using MyProcesses.Processes;
using MyTool;

namespace MyVision.Forms.Pages
{
    public partial class ProcessPage : UserControl
    {
        /// <summary>
        /// Set by the two-argument constructor or the property, and read by the Paint event and
        /// every handler.
        /// </summary>
        private ProcessRunBll _processRunBll;
        public ProcessRunBll ProcessRunBll { get => _processRunBll; set => _processRunBll = value; }
        /// <summary>
        /// Created by the field initializer for every instance, but placed in the left pane only by
        /// the two-argument constructor.
        /// </summary>
        UserHSmartWindowControl UserHSmartWindowControl = new UserHSmartWindowControl();
        /// <summary>
        /// Supplied by the owner of the page; every call uses ?.Invoke, so when it is unset,
        /// messages are dropped without error.
        /// </summary>
        public Action<string, LogInfoType> LogInfo;
        public ProcessPage()
        {
            // Builds only the designer layout; no process is attached and no node actions are
            // wired.
            InitializeComponent();
        }

        /// <summary>
        /// The page Name comes from the caller, while Text is set to the process name; the
        /// file-path code in the rename handler builds paths from Text, so the two must stay equal.
        /// </summary>
        public ProcessPage(string Name, ProcessRunBll ProcessRunBll)
        {
            InitializeComponent();
            this.Name = Name;
            this.ProcessRunBll = ProcessRunBll;
            this.Text = ProcessRunBll.Name;
            this.splitContainer1.Panel1.Controls.Add(UserHSmartWindowControl);
            UserHSmartWindowControl.Dock = DockStyle.Fill;
            // The node graph control belongs to the ProcessRunBll, not to the page, so it is
            // reparented into panel1 here.
            this.panel1.Controls.Add(_processRunBll.nodesControl);
            _processRunBll.nodesControl.Location = new Point(0, 0);
            // A fixed 5000 by 5000 size makes the graph larger than panel1, so panel1's AutoScroll
            // supplies scrollbars for moving around the graph.
            _processRunBll.nodesControl.Size = new Size(5000, 5000);
            // Runs before the += lines so that each action holds at most one copy of this page's
            // handler.
            RemoveAllHandler();
            _processRunBll.nodesControl.AddNodeAction += AddProcess;
            _processRunBll.nodesControl.CopyNodeAction += CopyProcess;
            _processRunBll.nodesControl.RenameNodeAction += RenameProcess;
            _processRunBll.nodesControl.InAndOutNodeAction += InAndOutProcess;
            _processRunBll.nodesControl.DeleteNodeAction += DeleteProcess;
            _processRunBll.nodesControl.EditNodeAction += EditProcess;
            _processRunBll.nodesControl.AddBranchAction += AddBranch;
            _processRunBll.nodesControl.DeleteBranchAction += DeleteBranch;
        }

        /// <summary>
        /// 控件绘制的事件
        /// </summary>
        private void ProcessPage_Paint(object sender, PaintEventArgs e)
        {
            // On every repaint, the button colour follows the Result of the last run: Success
            // style when true, Danger style otherwise.
            if (this.ProcessRunBll.Result)
                uiButtonRun.ButtonType = ReaLTaiizor.Util.HopeButtonType.Success;
            else
                uiButtonRun.ButtonType = ReaLTaiizor.Util.HopeButtonType.Danger;
            // The first out value of GetImage is discarded, and the viewer is updated only when
            // GetImage returns true.
            if (ProcessRunBll.GetImage(out _, out HalconDotNet.HObject Image))
                UserHSmartWindowControl.ShowHoImage(Image, true);
        }

        /// <summary>
        /// Delegate removal matches both method and target, so this detaches only the handlers
        /// bound to this page instance; removing a handler that is not attached does nothing.
        /// </summary>
        public void RemoveAllHandler()
        {
            _processRunBll.nodesControl.AddNodeAction -= AddProcess;
            _processRunBll.nodesControl.CopyNodeAction -= CopyProcess;
            _processRunBll.nodesControl.RenameNodeAction -= RenameProcess;
            _processRunBll.nodesControl.InAndOutNodeAction -= InAndOutProcess;
            _processRunBll.nodesControl.DeleteNodeAction -= DeleteProcess;
            _processRunBll.nodesControl.EditNodeAction -= EditProcess;
            _processRunBll.nodesControl.AddBranchAction -= AddBranch;
            _processRunBll.nodesControl.DeleteBranchAction -= DeleteBranch;
        }

        /// <summary>
        /// 运行按钮
        /// </summary>
        private void uiButtonRun_Click(object sender, EventArgs e)
        {
            // BeginInvoke queues the work on this control's UI thread to run after the click
            // handler returns; Run itself still executes on the UI thread.
            this.BeginInvoke(new Action(() =>
            {
                UserHSmartWindowControl.ClearObj();
                LogInfo?.Invoke($"流程[{this.ProcessRunBll.Name}]开始运行", LogInfoType.INFO);
                bool Result = this.ProcessRunBll.Run();
                // Msg is read after Run so that it reflects this run, and it goes into the
                // completion log entry.
                string Msg = this.ProcessRunBll.Msg;
                // The completion entry is logged as PASS when Run returned true and as ERROR
                // otherwise.
                LogInfo?.Invoke($"流程[{this.ProcessRunBll.Name}]运行完成,结果:{Msg}", Result ? LogInfoType.PASS : LogInfoType.ERROR);
                if (ProcessRunBll.GetImage(out _, out HalconDotNet.HObject ShowImage))
                    UserHSmartWindowControl.ShowHoImage(ShowImage, true);
                // Uses the same colour rule as the Paint handler, applied right away instead of
                // waiting for the next repaint.
                if (Result)
                    uiButtonRun.ButtonType = ReaLTaiizor.Util.HopeButtonType.Success;
                else
                    uiButtonRun.ButtonType = ReaLTaiizor.Util.HopeButtonType.Danger;

            }));
        }

        /// <summary>
        /// Descript from the node is mapped to a tool class name. For process "Main" and step
        /// "Blob1", the config path becomes allProcessPath + "Main\Blob1.json". Inputs, outputs and
        /// mappings are saved and recompiled only when AddStep succeeds.
        /// </summary>
        public void AddProcess(string ProcessName, string Descript)
        {
            string ToolClass = ProcessRunBll.Node2ToolClassName(Descript);
            string Path = GlobalVar.allProcessPath + ProcessRunBll.Name + @"\" + ProcessName + ".json";
            if (ProcessRunBll.AddStep(ProcessRunBll.Name, ProcessName, ToolClass, Path))
            {
                ProcessRunBll.SaveInputs();
                ProcessRunBll.SaveOutputs();
                ProcessRunBll.CompileMappings();
            }
            else //没那么容易添加
                LogInfo?.Invoke($"流程[{Text}]添加步骤\"{ProcessName}\"失败", LogInfoType.ERROR);
        }
        /// <summary>
        /// A step's settings live either in a single "&lt;step&gt;.json" file or in a folder named
        /// after the step. Only one of the two is copied, and the JSON file takes priority when it
        /// exists.
        /// </summary>
        public void CopyProcess(string oriProcessName, string newProcessName, string Descript)
        {
            var Steps = ProcessRunBll.GetSteps();
            if (!Steps.ContainsKey(oriProcessName))
                return;
            string ToolClass = ProcessRunBll.Node2ToolClassName(Descript);
            string oriPath = GlobalVar.allProcessPath + ProcessRunBll.Name + @"\" + oriProcessName + ".json";
            string newPath = GlobalVar.allProcessPath + ProcessRunBll.Name + @"\" + newProcessName + ".json";
            // The true argument overwrites any existing file that has the new name.
            if (File.Exists(oriPath))
                File.Copy(oriPath, newPath, true);
            else // config 类的流程复制
            {
                string oriFolder = GlobalVar.allProcessPath + ProcessRunBll.Name + @"\" + oriProcessName;
                string newFolder = GlobalVar.allProcessPath + ProcessRunBll.Name + @"\" + newProcessName;
                if (Directory.Exists(oriFolder))
                {
                    // The old target folder is removed first, so files from an earlier step with
                    // the new name are not mixed into the copy.
                    if (Directory.Exists(newFolder))
                        Directory.Delete(newFolder, true);
                    Tool.CopyDirectory(oriFolder, newFolder);
                    //复制文件修改名称
                    var files = Directory.GetFiles(newFolder);
                    foreach (var file in files)
                    {
                        string Filename = Path.GetFileName(file);
                        // Replace changes every occurrence of the old name in the file name, not
                        // only the prefix; for example, "Blob1_a.dat" becomes "Blob2_a.dat".
                        if (Filename.StartsWith(oriProcessName))
                        {
                            string newFilename = Filename.Replace(oriProcessName, newProcessName);
                            string newFilePath = Path.Combine(newFolder, newFilename);
                            File.Move(file, newFilePath);
                        }

                    }
                }
            }

            // newPath is passed even when only a folder was copied, so the .json file at that path
            // may not exist.
            if (ProcessRunBll.AddStep(ProcessRunBll.Name, newProcessName, ToolClass, newPath))
            {
                ProcessRunBll.SaveInputs();
                ProcessRunBll.SaveOutputs();
                ProcessRunBll.CompileMappings();
            }
            else //没那么容易添加
                LogInfo?.Invoke($"流程[{Text}]复制步骤\"{oriProcessName}\"为\"{newProcessName}\"失败", LogInfoType.ERROR);
        }

        // 添加一个 ProcessInputsSelectForm 
        private void InAndOutProcess(string ProcessName)
        {
            // Steps not found in the process are ignored without a message.
            var Steps = ProcessRunBll.GetSteps();
            if (!Steps.ContainsKey(ProcessName))
                return;
            var form = new ProcessInputsSelectForm(ProcessName, ProcessRunBll);
            form.Text = ProcessName;
            // The dialog is modal, and the saves below run after it closes, however it was closed.
            form.ShowDialog();
            ProcessRunBll.SaveInputs();
            ProcessRunBll.SaveOutputs();
            ProcessRunBll.CompileMappings();
        }

        public void DeleteProcess(string ProcessName)
        {
            try
            {
                var Steps = ProcessRunBll.GetSteps();
                if (!Steps.ContainsKey(ProcessName))
                    return;
                // The directory of this path is the process folder, which holds every step's
                // files.
                string Path = GlobalVar.allProcessPath + ProcessRunBll.Name + @"\" + ProcessName + ".json";
                if (string.IsNullOrEmpty(ProcessName) || string.IsNullOrEmpty(Path))
                    return;
                string directory = System.IO.Path.GetDirectoryName(Path);
                // The pattern "Blob1.*" matches every file named "Blob1" with any extension in the
                // process folder.
                string[] files = Directory.GetFiles(directory, ProcessName + ".*");
                foreach (var file in files)
                {
                    try
                    {
                        if (File.Exists(file))
                            File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Debug.WriteLine($"删除文件 {file} 时出错: {ex.Message}");
                        LogInfo?.Invoke($"流程[{Text}]移除步骤\"{ProcessName}\"失败,原因是{ex.Message}", LogInfoType.ERROR);
                        // Returning here leaves the step in the process, while the files deleted
                        // before the error stay deleted.
                        return;
                    }
                }
                if (Directory.Exists(directory + "\\" + ProcessName))
                    Directory.Delete(directory + "\\" + ProcessName, true);
                // The step is removed from the process only after its files and folder are gone,
                // so a failed Remove still leaves the files deleted.
                if (!ProcessRunBll.Remove(ProcessName))
                    LogInfo?.Invoke($"流程[{Text}]移除步骤\"{ProcessName}\"失败", LogInfoType.ERROR);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                LogInfo?.Invoke($"流程[{Text}]移除步骤\"{ProcessName}\"失败,原因是{ex.Message}", LogInfoType.ERROR);
            }
        }

        //重命名
        private void RenameProcess(string ProcessName, string newProcessName)
        {
            // Renaming an unknown step is ignored without a message.
            var Steps = ProcessRunBll.GetSteps();
            if (!Steps.ContainsKey(ProcessName))
                return;
            ProcessRenameEvent(ProcessName, newProcessName);
        }

        private void ProcessRenameEvent(string oriName, string newName)
        {
            var Steps = ProcessRunBll.GetSteps();
            // A new name that is already a step stops the rename before any file is touched.
            if (Steps.ContainsKey(newName))
            {
                MessageBox.Show($"重命名失败,步骤名称[{newName}]已存在!", "异常");
                return;
            }
            if (Steps.ContainsKey(oriName))
            {
                string oriPath = GlobalVar.allProcessPath + Text + @"\" + oriName + ".json";
                string newPath = GlobalVar.allProcessPath + Text + @"\" + newName + ".json";
                string directory = Path.GetDirectoryName(oriPath);
                // Each "<old>.<ext>" file becomes "<new>.<ext>"; for example, "Blob1.json" becomes
                // "Blob2.json".
                string[] files = Directory.GetFiles(directory, oriName + ".*");
                foreach (var file in files)
                {
                    try
                    {
                        string extension = Path.GetExtension(file);
                        string newFilePath = Path.Combine(directory, newName + extension);
                        if (!File.Exists(newFilePath))
                        {
                            File.Move(file, newFilePath);
                            System.Diagnostics.Debug.WriteLine($"文件已重命名: {file} -> {newFilePath}");
                        }
                        else
                        {
                            // Returning here skips ProcessRunBll.Rename, so the step keeps its old
                            // name in the process.
                            LogInfo?.Invoke($"流程[{Text}]重命名步骤\"{oriName}\"为\"{newName}\"失败,原因是{"命名重复"}", LogInfoType.ERROR);
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Debug.WriteLine($"重命名文件 {file} 时出错: {ex.Message}");
                        LogInfo?.Invoke($"流程[{Text}]重命名步骤\"{oriName}\"为\"{newName}\"失败,原因是{ex.Message}", LogInfoType.ERROR);
                        return;
                    }
                }
                //下面这个删除文件夹是针对特定工具生成的配置文件一般有多个，比如 ColorMatch 工具生成了6个配置文件，保存在一个文件夹里
                if (Directory.Exists(directory + "\\" + oriName))//如果存在文件夹，先改名那个文件夹，再再文件夹里的文件修改名称
                {
                    Directory.Move(directory + "\\" + oriName, directory + "\\" + newName);
                    // GetDirectoryName of "...\Main\New\Old.json" is "...\Main\New", which is the
                    // folder just moved; files inside it are still named after the old step.
                    var newDirectory = Path.GetDirectoryName(GlobalVar.allProcessPath + Text + @"\" + newName + "\\" + oriName + ".json");
                    files = Directory.GetFiles(newDirectory, oriName + ".*");
                    foreach (var file in files)
                    {
                        try
                        {
                            string extension = Path.GetExtension(file);
                            string newFilePath = Path.Combine(newDirectory, newName + extension);
                            if (!File.Exists(newFilePath))
                            {
                                if (!Directory.Exists(newDirectory))
                                    Directory.CreateDirectory(newDirectory);
                                File.Move(file, newFilePath);
                                System.Diagnostics.Debug.WriteLine($"文件已重命名: {file} -> {newFilePath}");
                            }
                            else
                            {
                                LogInfo?.Invoke($"流程[{Text}]重命名步骤\"{oriName}\"为\"{newName}\"失败,原因是{"命名重复"}", LogInfoType.ERROR);
                                return;
                            }
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Debug.WriteLine($"重命名文件 {file} 时出错: {ex.Message}");
                            LogInfo?.Invoke($"流程[{Text}]重命名步骤\"{oriName}\"为\"{newName}\"失败,原因是{ex.Message}", LogInfoType.ERROR);
                            return;
                        }
                    }
                }
                // The process object is renamed only after every file move has succeeded.
                ProcessRunBll.Rename(oriName, newName);
                LogInfo?.Invoke($"流程[{Text}]重命名步骤\"{oriName}\"为\"{newName}\"成功", LogInfoType.PASS);
            }
        }

        /// <summary>
        /// Edits a clone of the step rather than the step itself. The original stays in Steps until
        /// the clone replaces it at the end, so an exception leaves the original in place.
        /// </summary>
        private void EditProcess(string ProcessName)
        {
            try
            {
                var Steps = ProcessRunBll.GetSteps();
                if (!Steps.ContainsKey(ProcessName))
                    return;
                // The full type name drives both the reflection check and the choice of editor
                // below.
                string strType = Steps[ProcessName].GetType().ToString();//类型全称
                string path = GlobalVar.allProcessPath + ProcessRunBll.Name + @"\" + ProcessName + ".json";//物理路径
                if (string.IsNullOrEmpty(ProcessName) || string.IsNullOrEmpty(strType) || string.IsNullOrEmpty(path))
                    return;
                // The type is resolved only in the assembly that contains IProcess; when it is not
                // found there, editing stops with an error.
                Type type = IProcess.GetExecutingAssembly().GetType(strType);//调用反射
                if (type == null)
                {
                    LogInfo?.Invoke($"流程[{Text}]步骤\"{ProcessName}\"打开失败了,类[{strType}]不存在", LogInfoType.ERROR);
                    return;
                }
                //打开界面
                Steps[ProcessName].Save(System.IO.Path.GetDirectoryName(path));//保存参数
                IProcess c = Steps[ProcessName].Clone() as IProcess;//复制一个
                //保存输入图片
                Object i_InputImage = null;//输入图像
                // The input image is copied according to its type: Halcon via CopyObj(1, -1),
                // OpenCV Mat via Clone, Bitmap via Clone. Uninitialized or empty images are
                // skipped, which leaves i_InputImage null.
                if (c.InputImage != null)
                {
                    if (c.InputImage is HalconDotNet.HObject hImage)
                    {
                        if (hImage.IsInitialized())
                            i_InputImage = hImage.CopyObj(1, -1);
                    }
                    else if (c.InputImage is OpenCvSharp.Mat mat)
                    {
                        if (mat.Empty() == false)
                            i_InputImage = mat.Clone();
                    }
                    else if (c.InputImage is System.Drawing.Bitmap bitmap)
                    {
                        i_InputImage = bitmap.Clone();
                    }
                }
                // The editor is chosen by both a substring of the type name and the runtime type.
                // Anything that is neither a camera nor a communicator config falls through to the
                // last branch.
                if (strType.Contains("CameraConfig") && c is CameraConfig cameraConfig)
                {
                    CameraForm Form = new CameraForm(GlobalVar.dicCameras.Items, cameraConfig, path);
                    Form.ShowDialog();
                    // Load reads back whatever the form wrote to the path; strProcessName is set
                    // after Load so that the step keeps its name.
                    if (!c.Load(path))//编辑后Load下参数
                        LogInfo?.Invoke($"流程[{Text}]步骤\"{ProcessName}\"加载失败了", LogInfoType.ERROR);
                    c.strProcessName = ProcessName;
                }
                else if (strType.Contains("Communicators") && c is CommunicatorConfig communicatorConfig)
                {
                    CommunicatorForm Form = new CommunicatorForm(GlobalVar.dicCommunicators.Items, communicatorConfig, path);
                    Form.ShowDialog();
                    if (!c.Load(path))//编辑后Load下参数
                        LogInfo?.Invoke($"流程[{Text}]步骤\"{ProcessName}\"加载失败了", LogInfoType.ERROR);
                    c.strProcessName = ProcessName;
                }
                else//剩下就是VP和杂项工具
                {
                    // VisionPro tools get the copied image and open non-modally. Execution
                    // continues at once, and no Load is done for them.
                    if (c is VisionProTool form)
                    {
                        form.InputImage = i_InputImage;
                        form.Show();
                    }
                    else
                    {
                        ProcessEditForm Form = new ProcessEditForm(c, path);
                        Form.ShowDialog();
                        // hasChanged only affects logging; Load runs whether or not anything
                        // changed.
                        if (Form.hasChanged)
                            LogInfo?.Invoke($"流程[{Text}]步骤\"{ProcessName}\"更新了", LogInfoType.WARN);
                        if (!c.Load(path))//编辑后Load下参数
                            LogInfo?.Invoke($"流程[{Text}]步骤\"{ProcessName}\"加载失败了", LogInfoType.ERROR);
                        c.strProcessName = ProcessName;
                    }
                }
                //加载输入图片
                if (i_InputImage != null)
                {
                    if (i_InputImage is HalconDotNet.HObject hImage)
                    {
                        if (hImage.IsInitialized())
                            c.InputImage = hImage.CopyObj(1, -1);
                    }
                    else if (i_InputImage is OpenCvSharp.Mat mat)
                    {
                        if (mat.Empty() == false)
                            c.InputImage = mat.Clone();
                    }
                    else if (i_InputImage is System.Drawing.Bitmap bitmap)
                    {
                        c.InputImage = bitmap.Clone();
                    }
                }
                // The step holds its own copy, so the intermediate one is released.
                (i_InputImage as IDisposable)?.Dispose();
                //加载列表
                Steps[ProcessName] = c;//刷新列表
                // Refreshes the process's inputs and outputs for the replaced step.
                this.ProcessRunBll.UpdataInputsAndOutputs(ProcessName, c);
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                LogInfo?.Invoke($"流程[{Text}]步骤\"{ProcessName}\"编辑失败,原因是{e.Message}", LogInfoType.ERROR);
            }
        }

        /// <summary>
        /// Adds an output named after the current count, initially false; with 2 outputs, it adds
        /// "Branch2". Only ScriptTool steps are affected, and nothing is saved or recompiled here.
        /// </summary>
        private void AddBranch(string ProcessName)
        {
            var Steps = ProcessRunBll.GetSteps();
            if (!Steps.ContainsKey(ProcessName))
                return;
            if (Steps[ProcessName] is ScriptTool ScriptTool)
            {
                ScriptTool.Params.Outputs.Add($"Branch{ScriptTool.Params.Outputs.Count}", false);
                System.Diagnostics.Debug.WriteLine($"脚本工具[{ProcessName}]增加了Branch{ScriptTool.Params.Outputs.Count - 1}");
            }
        }


        // 删除一个OutParam
        private void DeleteBranch(string ProcessName)
        {
            // Only ScriptTool steps are affected, and nothing is saved or recompiled here.
            var Steps = ProcessRunBll.GetSteps();
            if (!Steps.ContainsKey(ProcessName))
                return;
            if (Steps[ProcessName] is ScriptTool ScriptTool)
            {
                // The last branch is removed, so with 3 outputs "Branch2" goes.
                if (ScriptTool.Params.Outputs.Remove($"Branch{ScriptTool.Params.Outputs.Count - 1}"))
                {
                    // After the removal the count has already dropped by one, so it equals the
                    // index of the branch that was removed.
                    System.Diagnostics.Debug.WriteLine($"脚本工具[{ProcessName}]移除了Branch{ScriptTool.Params.Outputs.Count}");
                }
            }
        }
    }
}
