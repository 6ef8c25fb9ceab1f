/*
 * Runs the steps of an inspection flow against a table of named processes, then turns the results
 * into a display image and a CSV row. A flow node reaches RunNode through one of the attributed
 * wrapper methods. RunNode looks up the process stored under the node's text, fills its inputs
 * from other processes through UpdataInputs and the dotted mappings, runs it, and folds any
 * failure into the shared Result and Msg fields. GetOutput resolves a single dotted reference for
 * callers such as GetCsv. GetImage and GetCsv read Result, Msg and RunTime, so they describe a run
 * only after the flow has set those fields.
 */
using HalconDotNet;
using MyCameras;
using MyCommunicators;
using MyFlowNode;
using MyProcesses;
using MyProcesses.Alogrithms;
using MyVision.Forms.Pages.SettingPage;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace MyVision.ProcessRun
{
    public partial class ProcessContext : IFlowContext
    {
        /// <summary>
        /// Holds the processes by name; keys are matched against a node's text or the first part of
        /// a dotted reference, and UpdataInputs and GetOutput also require the stored IProcess to
        /// have strProcessName equal to that key.
        /// </summary>
        public ObservableConcurrentDictionary<string, object> dicContext = new ObservableConcurrentDictionary<string, object>();//检测工程
        /// <summary>
        /// Run state shared by all flow nodes: the start node resets these, failing nodes set
        /// Result false and add to Msg, and the end node clears bRuning, sets bCompleted and fills
        /// RunTime.
        /// </summary>
        public bool bRuning = false;
        public bool bCompleted = true;
        public bool Result = false;
        public string Msg = string.Empty;
        /// <summary>
        /// Set to 0 by the start node and computed in milliseconds from StartTime by the end node,
        /// so it reads 0 while a run is in progress.
        /// </summary>
        public double RunTime = 0;
        public DateTime StartTime = DateTime.Now;
        /// <summary>
        /// Size of the last image shown by GetImage, kept in fields because UpdateWindowSize runs
        /// through Invoke with no arguments and reads them from here.
        /// </summary>
        private HTuple ho_ImageWidth = new HTuple();
        private HTuple ho_ImageHeight = new HTuple();
        /// <summary>
        /// Canvas that GetImage draws into and then dumps as the record image; its size follows the
        /// latest input image.
        /// </summary>
        private HWindowControl hWindowControl = new HWindowControl();

        public ObservableConcurrentDictionary<string, BaseCommunicator> dicCommunicators { get; set; }
        public ObservableConcurrentDictionary<string, BaseCamera> dicCameras { get; set; }
        /// <summary>
        /// Keyed by process name; each tuple pairs a three-part dotted input reference of that
        /// process with a two- or three-part dotted reference to another process's Inputs, Outputs
        /// or Result, as parsed by UpdataInputs.
        /// </summary>
        public ConcurrentDictionary<string, List<Tuple<string, string>>> dicInputsMapping { get; set; }//<item1,item2>, item1当前工序配置, item2目标输入配置
        public ConcurrentDictionary<string, List<string>> dicOutputsMapping { get; set; }

        public ProcessContext(ObservableConcurrentDictionary<string, BaseCamera> dicCameras,
            ObservableConcurrentDictionary<string, BaseCommunicator> dicCommunicators,
            ConcurrentDictionary<string, List<Tuple<string, string>>> dicInputsMapping,
            ConcurrentDictionary<string, List<string>> dicOutputsMapping)
        {
            this.dicCameras = dicCameras;
            this.dicCommunicators = dicCommunicators;
            this.dicInputsMapping = dicInputsMapping;
            this.dicOutputsMapping = dicOutputsMapping;

            // Starts at 1920x1080 with font size 54 and line width 5; GetImage resizes the window
            // and font when an image of another size arrives.
            this.hWindowControl.Size = new System.Drawing.Size(1920, 1080);
            TAlgorithm.set_display_font(hWindowControl.HalconWindow, 54, "mono", "true", "false");
            HOperatorSet.SetLineWidth(hWindowControl.HalconWindow, 5);
            this.InitializeMethods();
            this.InitializeDelegates();
        }


        //根据mapping更新输入
        public void UpdataInputs(IProcess process)
        {
            // The process must have an entry in dicInputsMapping under its own name, and the
            // ConcurrentDictionary indexer throws KeyNotFoundException otherwise. Tuples are
            // applied in list order, so a later tuple writing the same target overwrites an
            // earlier one.
            string key = process.strProcessName;
            List<Tuple<string, string>> listTuple = dicInputsMapping[key];
            foreach (Tuple<string, string> tuple in listTuple)
            {
                if (string.IsNullOrEmpty(tuple.Item2) || tuple.Item2.Trim() == "") continue;//为空值，表示不参与匹配，不进行赋值
                // Only the third part, the target parameter name, decides what is written; for
                // example "Blob1.Inputs.Image" gives strValue "Image".
                string[] item1 = tuple.Item1.Split('.');//当前工序输入
                if (item1.Length < 3) continue;
                string strKey = item1[0];//工序名
                string strInput = item1[1];//输入、输出属性
                string strValue = item1[2];//参数值
                string[] item2 = tuple.Item2.Split('.');//被匹配工序输出￥
                if (item2.Length < 2) continue;
                string KEY = item2[0];//工序名
                string Inout = item2[1];//输入、输出属性
                // Example: "Cam1.Outputs.Image" gives KEY Cam1, Inout Outputs and Value Image.
                // Value is kept only for an exact three-part split, so two parts, or four or more,
                // leave it empty.
                string Value = item2.Length == 3 ? item2[2] : "";//参数值
                var obj = dicContext[KEY];
                if (obj == null) continue;
                if (obj is IProcess iPro)
                {
                    // Skips entries stored under a key that differs from the stored process's own
                    // name.
                    if (iPro.strProcessName != KEY) continue;
                    // Targets are matched in this order: Image, then Fixture, then a source Value
                    // of Result, then any name already present in the target's Inputs. A target
                    // name that matches none of these is left unchanged.
                    if (strValue == "Image")
                    {
                        switch (Inout)
                        {
                            case "Inputs":
                                if (Value == "Image") process.InputImage = iPro.InputImage;
                                else
                                    process.InputImage = iPro.Params.Inputs[Value];
                                break;
                            case "Outputs":
                                // Example: ("Blob1.Inputs.Image", "Cam1.Outputs.Image") sets
                                // Blob1's InputImage to Cam1's OutputImage, while a source of
                                // "Cam1.Outputs.Gray" takes Cam1's Params.Outputs["Gray"] instead.
                                if (Value == "Image") process.InputImage = iPro.OutputImage;
                                else
                                    process.InputImage = iPro.Params.Outputs[Value];
                                break;
                            default:
                                process.InputImage = null;
                                break;
                        }
                        // A two-part source such as "Cam1.Outputs" leaves Value empty, and this
                        // line then makes the input image null whatever the switch assigned.
                        if (Value == "") process.InputImage = null;
                    }
                    else if (strValue == "Fixture")
                    {
                        // Inputs and Outputs both copy the source's own Params.Fixture, so the
                        // middle part matters only in that any other value leaves the fixture as
                        // it was; an empty Value then resets it to a new Fixture.
                        switch (Inout)
                        {
                            case "Inputs":
                                process.Params.Fixture = iPro.Params.Fixture;
                                break;
                            case "Outputs":
                                process.Params.Fixture = iPro.Params.Fixture;
                                break;
                        }
                        if (Value == "") process.Params.Fixture = new Fixture();
                    }
                    else if (Value == "Result")//获取运行结果
                    {
                        // Here the source Value, not the target name, picks the case:
                        // "Match1.Outputs.Result" stores Match1's Result flag under the target
                        // name for either middle part, even if that name is not yet in Inputs.
                        switch (Inout)
                        {
                            case "Inputs":
                                process.Params.Inputs[strValue] = iPro.Result;
                                break;
                            case "Outputs":
                                process.Params.Inputs[strValue] = iPro.Result;
                                break;
                            default:
                                process.Params.Inputs[strValue] = null;
                                break;
                        }
                    }
                    else if (process.Params.Inputs.Contains(strValue))
                    {
                        // Only names already present in the target's Inputs are written: target
                        // "Blob1.Inputs.MinArea" with source "Match1.Outputs.Score" copies
                        // Match1's Params.Outputs["Score"] into Blob1's Params.Inputs["MinArea"].
                        switch (Inout)
                        {
                            case "Inputs":
                                process.Params.Inputs[strValue] = iPro.Params.Inputs[Value];
                                break;
                            case "Outputs":
                                process.Params.Inputs[strValue] = iPro.Params.Outputs[Value];
                                break;
                            default:
                                process.Params.Inputs[strValue] = null;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves one dotted reference to a value, using the same parsing as UpdataInputs. It
        /// returns true once the source process and a known middle part are found, even when the
        /// stored value is null. Any exception gives false with obj still null.
        /// </summary>
        public bool GetOutput(string map, out object obj)
        {
            obj = null;
            if (string.IsNullOrEmpty(map)) return false;//为空值，表示被匹配工序输入为null
            try
            {
                string[] item2 = map.Split('.');//被匹配工序输出￥
                // A single-part reference cannot name a section, so it fails before dicContext is
                // read.
                if (item2.Length <= 1) return false;
                string KEY = item2[0];//工序名
                string Inout = item2[1];//输入、输出属性
                string Value = item2.Length == 3 ? item2[2] : "";//参数值
                var objOut = dicContext[KEY];
                if (objOut is IProcess iPro)
                {
                    if (iPro.strProcessName != KEY) return false;//工序名不符合
                    // For a Result reference the middle part only has to be Inputs or Outputs;
                    // both return the process's Result flag.
                    if (Value == "Result")//获取运行结果
                    {
                        switch (Inout)
                        {
                            case "Inputs":
                                obj = iPro.Result;
                                break;
                            case "Outputs":
                                obj = iPro.Result;
                                break;
                            default:
                                return false;
                        }
                    }
                    else
                    {
                        switch (Inout)
                        {
                            case "Inputs":
                                obj = iPro.Params.Inputs[Value];
                                break;
                            case "Outputs":
                                obj = iPro.Params.Outputs[Value];
                                break;
                            default:
                                return false;
                        }
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch { return false; }
        }
        /// <summary>
        /// str is converted from whatever GetOutput left in obj, which is null on failure, so the
        /// returned flag, not the string, tells whether the lookup succeeded.
        /// </summary>
        public bool GetStringOutput(string map, out string str)
        {
            bool result = GetOutput(map, out object obj);
            str = ProcessParams.ConvertToString(obj);
            return result;
        }

        #region 流程节点
        /// <summary>
        /// Shared body of the tool nodes. A node whose text has no IProcess entry in dicContext is
        /// passed over, leaving node.Result, Result and Msg unchanged. Otherwise the inputs are
        /// refreshed and the process runs unless the node is set to break; a failure marks both the
        /// node and the whole run as failed.
        /// </summary>
        private void RunNode(FlowNode node)
        {
            // These nodes never choose another branch; only the branch nodes set other values.
            node.BranchIndex = "0";
            string key = node.Text;//获取工序名称
            try
            {
                if (dicContext.ContainsKey(key) && dicContext[key] is IProcess)//切换工具
                {
                    IProcess iPro = dicContext[key] as IProcess;
                    // Cleared before mapping so that a process with no image mapping does not run
                    // on the image left from its previous run.
                    iPro.InputImage = null;
                    UpdataInputs(iPro);

                    #region  跳过运行
                    // A node marked Break is skipped without running, and the node always passes.
                    // The process reports success, except under the "T306通讯" description, where it
                    // is marked failed with its own message while the overall Result is left as it
                    // was.
                    if (node.Break == true)
                    {
                        switch (node.Description)
                        {
                            case "T306通讯":
                                node.BranchIndex = "0";
                                node.Result = true;
                                iPro.Result = false;
                                iPro.Msg = "T306通讯未启用";
                                return;
                            default:
                                node.BranchIndex = "0";
                                node.Result = true;
                                iPro.Result = true;
                                iPro.Msg = string.Empty;
                                return;
                        }
                    }
                    #endregion

                    bool result = iPro.Run();
                    if (!result)
                    {
                        node.Result = false;
                        this.Result = false;
                        // Msg collects one "[name]message" entry per failure. An identical entry
                        // already in Msg is not added again, so a process failing the same way on
                        // a repeated node appears once.
                        if (!string.IsNullOrEmpty(iPro.Msg) && !this.Msg.Contains($"[{iPro.strProcessName}]{iPro.Msg}"))
                            this.Msg += $"[{iPro.strProcessName}]{iPro.Msg}";//记录原因
                    }
                    else
                        node.Result = true;
                }
            }
            catch (Exception e)
            {
                node.Result = false;
                this.Result = false;
                // Exception text is appended without the duplicate check used for normal failures.
                Msg += $"[{key}]运行发生意外,{e.Message}";
            }
        }

        //通讯
        [NodeAttribute("相机取图", "通讯", "Basic", "相机取图")]
        public void 相机取图(FlowNode node)
        {
            // Each tool node below only forwards to RunNode, so what it does comes from the
            // process stored in dicContext under the node's text, not from the method it lands in.
            RunNode(node);
        }

        [NodeAttribute("通讯测试", "通讯", "Basic", "通讯测试")]
        public void 通讯测试(FlowNode node)
        {
            RunNode(node);
        }
        [NodeAttribute("T306通讯", "通讯", "Basic", "T306通讯")]
        public void T306通讯(FlowNode node)
        {
            RunNode(node);
        }

        //算法
        [NodeAttribute("模板匹配工具", "算法", "Basic", "模板匹配工具")]
        public void 模板匹配工具(FlowNode node)
        {
            RunNode(node);
        }

        [NodeAttribute("多模板匹配工具", "算法", "Basic", "多模板匹配工具")]
        public void 多模板匹配工具(FlowNode node)
        {
            RunNode(node);
        }

        [NodeAttribute("斑点工具", "算法", "Basic", "斑点工具")]
        public void 斑点工具(FlowNode node)
        {
            RunNode(node);
        }

        [NodeAttribute("读码工具", "算法", "Basic", "读码工具")]
        public void 读码工具(FlowNode node)
        {
            RunNode(node);
        }

        [NodeAttribute("找线工具", "算法", "Basic", "找线工具")]
        public void 找线工具(FlowNode node)
        {
            RunNode(node);
        }

        //图像处理
        [NodeAttribute("单图像处理工具", "图像处理工具", "Basic", "单图像处理工具")]
        public void 单图像处理工具(FlowNode node)
        {
            RunNode(node);
        }

        [NodeAttribute("点云转换工具", "图像处理工具", "Basic", "点云转换工具")]
        public void 点云转换工具(FlowNode node)
        {
            RunNode(node);
        }
        //图像处理
        [NodeAttribute("线线交点工具", "图像处理工具", "Basic", "线线交点工具")]
        public void 线线交点工具(FlowNode node)
        {
            RunNode(node);
        }

        //深度学习
        [NodeAttribute("YOLO推理工具", "深度学习", "Basic", "YOLO推理工具")]
        public void YOLO推理工具(FlowNode node)
        {
            RunNode(node);
        }

        [NodeAttribute("TensorRT推理工具", "深度学习", "Basic", "TensorRT推理工具")]
        public void TensorRT推理工具(FlowNode node)
        {
            RunNode(node);
        }

        [NodeAttribute("字符识别工具", "深度学习", "Basic", "字符识别工具")]
        public void 字符识别工具(FlowNode node)
        {
            RunNode(node);
        }


        //自定义工具
        [NodeAttribute("端口测试工具", "自定义工具", "Basic", "端口测试工具")]
        public void 端口测试工具(FlowNode node)
        {
            RunNode(node);
        }
        [NodeAttribute("工序检查工具", "自定义工具", "Basic", "工序检查工具")]
        public void 工序检查工具(FlowNode node)
        {
            RunNode(node);
        }
        [NodeAttribute("转产检查工具", "自定义工具", "Basic", "转产检查工具")]
        public void 转产检查工具(FlowNode node)
        {
            RunNode(node);
        }



        /// <summary>
        /// Like the tool nodes above, these forward to RunNode, so a script, delay or fixture step
        /// fails the run only if its process's Run returns false or throws.
        /// </summary>
        [NodeAttribute("脚本", "工具", "Basic", "脚本")]
        public void 脚本(FlowNode node)
        {
            RunNode(node);
        }


        [NodeAttribute("延时", "工具", "Basic", "延时")]
        public void 延时(FlowNode node)
        {
            RunNode(node);
        }

        [NodeAttribute("创建固定跟随", "工具", "Basic", "创建固定跟随")]
        public void 创建固定跟随(FlowNode node)
        {
            RunNode(node);
        }
        #endregion


        #region 辅助

        //获取输出图像
        public bool GetImage(Layout layout, out HObject InputImage, out HObject RecordImage)
        {
            InputImage = null;
            RecordImage = null;
            try
            {
                // Draws the layout's input image, then the records of up to three processes, then
                // the run message, and dumps the window as RecordImage. Each label needs at least
                // three dotted parts, but only the first part, the process name, is used. A label
                // with fewer parts is skipped, and a null label throws, so the method returns
                // false.
                if (layout == null) return false;
                string ProcessName = layout.ProcessName;
                string InputImageLabel = layout.InputImage;
                string ImageResult1 = layout.RecordImage1;
                string ImageResult2 = layout.RecordImage2;
                string ImageResult3 = layout.RecordImage3;
                string[] arr = new string[0];
                string key = string.Empty, name = string.Empty, strValue = string.Empty;


                arr = InputImageLabel.Split('.');
                if (arr.Length > 2)
                {
                    key = arr[0];
                    name = arr[1];
                    strValue = arr[2];
                    // The process is cast without a ContainsKey check, so an unknown name ends in
                    // the catch and returns false. The image may be a Halcon object, a Bitmap or
                    // an OpenCvSharp Mat; the last two are converted through TAlgorithm.
                    object obj = ((IProcess)dicContext[key]).OutputImage;
                    var inImg = obj as HObject;
                    if (inImg != null && inImg.IsInitialized())
                        InputImage = obj as HObject;
                    else if (obj is System.Drawing.Bitmap)
                    { TAlgorithm.Bitmap2HObject((System.Drawing.Bitmap)obj, out HObject iImg); InputImage = iImg; }
                    else if (obj is OpenCvSharp.Mat)
                    { TAlgorithm.Mat2HObject((OpenCvSharp.Mat)obj, out HObject iImg); InputImage = iImg; }
                    if (InputImage != null && InputImage.IsInitialized())
                    {
                        HOperatorSet.GetImageSize(InputImage, out ho_ImageWidth, out ho_ImageHeight);
                        // && binds tighter than ||, so the window is resized when either dimension
                        // is known and differs from the window; for example, a 2448x2048 image on
                        // the initial 1920x1080 window triggers UpdateWindowSize.
                        if (ho_ImageWidth.Length > 0 && (int)ho_ImageWidth.TupleInt() != this.hWindowControl.Size.Width
                            || ho_ImageHeight.Length > 0 && (int)ho_ImageHeight.TupleInt() != this.hWindowControl.Size.Height)
                        {
                            // Invoke runs the resize on the thread that owns the control, as
                            // WinForms requires when a control's size is changed from another
                            // thread.
                            this.hWindowControl.Invoke(new Action(UpdateWindowSize));
                        }
                    }
                    TAlgorithm.DispImage(InputImage, this.hWindowControl.HalconWindow);
                }

                // Record overlays are drawn over the input image in the order of the three labels.
                // Unlike the input image label, a name missing from dicContext is skipped here
                // rather than failing the method.
                arr = ImageResult1.Split('.');
                if (arr.Length > 2)
                {
                    key = arr[0];
                    name = arr[1];
                    strValue = arr[2];
                    if (this.dicContext.ContainsKey(key))
                    {
                        ObjectRecord objectRecord = ((IProcess)this.dicContext[key]).Record;
                        if (objectRecord != null)
                            objectRecord.Display(this.hWindowControl.HalconWindow);
                    }
                }
                arr = ImageResult2.Split('.');
                if (arr.Length > 2)
                {
                    key = arr[0];
                    name = arr[1];
                    strValue = arr[2];
                    if (this.dicContext.ContainsKey(key))
                    {
                        ObjectRecord objectRecord = ((IProcess)this.dicContext[key]).Record;
                        if (objectRecord != null)
                            objectRecord.Display(this.hWindowControl.HalconWindow);
                    }
                }
                arr = ImageResult3.Split('.');
                if (arr.Length > 2)
                {
                    key = arr[0];
                    name = arr[1];
                    strValue = arr[2];
                    if (this.dicContext.ContainsKey(key))
                    {
                        ObjectRecord objectRecord = ((IProcess)this.dicContext[key]).Record;
                        if (objectRecord != null)
                            objectRecord.Display(this.hWindowControl.HalconWindow);
                    }
                }



                // Sets Msg to the success text when the run passed, so the drawn message reflects
                // the final state; a failing run keeps its collected reasons.
                if (Result) { Msg = "运行成功"; HOperatorSet.SetColor(this.hWindowControl.HalconWindow, "green"); }
                else HOperatorSet.SetColor(this.hWindowControl.HalconWindow, "red");
                TAlgorithm.disp_message(this.hWindowControl.HalconWindow, Msg, "image", 0, 0, Result ? "green" : "red", "true");
                // The dumped window, holding the image, overlays and message, becomes RecordImage,
                // sized like the window, which follows the last resized input image.
                HOperatorSet.DumpWindowImage(out RecordImage, this.hWindowControl.HalconWindow);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Builds one CSV row: five fixed columns from csv.ProcessName and the run state, then one
        /// column per csv.Others reference, resolved through GetOutput. DataTitle always lists ten
        /// data columns, 数据0 to 数据9, while ResultData gets a key only for references that resolve
        /// to a non-null value.
        /// </summary>
        public bool GetCsv(CsvSetting csv, out List<string> DataTitle, out Dictionary<string, object> ResultData)
        {
            DataTitle = new string[] { "名称", "时间", "耗时", "结果", "原因", "数据0", "数据1", "数据2", "数据3", "数据4", "数据5", "数据6", "数据7", "数据8", "数据9", }.ToList();
            ResultData = new Dictionary<string, object>();
            try
            {
                // If csv is null, reading ProcessName throws before any Add, and the method
                // returns false with ResultData empty.
                ResultData.Add("名称", csv.ProcessName);//名称
                // Time is written as hour-minute-second-fraction, for example 14-05-09-1234, with
                // no date part.
                ResultData.Add("时间", DateTime.Now.ToString("HH-mm-ss-ffff"));//时间
                ResultData.Add("耗时", $"{RunTime}ms");//耗时
                ResultData.Add("结果", Result);//结果
                ResultData.Add("原因", Msg);//原因
                for (int i = 0; i < csv.Others.Count; i++)
                {
                    string key = $"数据{i}";
                    string map = csv.Others[i];
                    // The returned flag is ignored; a failed or null reference leaves obj null,
                    // and its column is skipped.
                    GetOutput(map, out object obj);
                    if (obj == null)
                    {
                        continue;
                    }
                    Type type = obj.GetType();
                    switch (type)
                    {
                        // Doubles keep four decimals, so 3.14159265 becomes "3.1416"; every other
                        // type goes through ProcessParams.ConvertToString.
                        case Type _ when type == typeof(double):
                            {  //保存小数位
                                ResultData?.Add(key, ((double)obj).ToString("F4"));
                                break;
                            }
                        default:
                            {   //保存字符     
                                ResultData?.Add(key, ProcessParams.ConvertToString(obj));
                                break;
                            }
                    }
                }
                return true;
            }
            catch { return false; }
        }

        //按图像尺寸调整显示窗口
        private void UpdateWindowSize()
        {
            // Reads the size GetImage stored, and is reached only through Invoke from GetImage.
            this.hWindowControl.Size = new System.Drawing.Size((int)ho_ImageWidth, (int)ho_ImageHeight);
            // The font size scales with image width using integer division, replacing the fixed 54
            // set in the constructor; for example, 2448 / 20 = 122.
            TAlgorithm.set_display_font(hWindowControl.HalconWindow, ho_ImageWidth.I / 20, "mono", "true", "false");
        }
        #endregion
    }
}
