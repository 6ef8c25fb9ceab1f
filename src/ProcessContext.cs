/*
 * Runs the nodes of a vision flow against a shared set of named processes, then turns the outcome
 * into a display image and a CSV row. 开始 resets the run state, and each tool node method hands off
 * to RunNode. RunNode finds the process whose key equals the node text, refreshes its inputs
 * through the mapping engine and runs it. 结束 stamps completion and elapsed time. Result and Msg
 * live in fields that every node reads and writes: 开始 sets Result true and only failing nodes
 * clear it. GetImage and GetCsv report from that state and use GetValue to resolve
 * "Name.Type.Index" paths.
 */
using HalconDotNet;
using Microsoft.Win32;
using MyFlowNode;
using MyProcesses;
using MyProcesses.Alogrithms;
using MyProcesses.Processes;
using MyVision.Forms;
using MyVision.Forms.Pages;
using OpenCvSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using SettingPage = MyVision.Forms.Pages.SettingPage;

namespace MyVision
{
    /// <summary>
    /// Implements the flow context: public node methods carry NodeAttribute, and 开始, 结束, 分支 and 多分支
    /// override base members. All run state is kept in instance fields, so every node of a run
    /// reads and writes the same instance state.
    /// </summary>
    public class ProcessContext : IFlowContext
    {
        /// <summary>
        /// Holds the flow's processes keyed by name. GetValue and RunNode look a process up by
        /// the map prefix or by the node text, so keys must match those strings exactly.
        /// </summary>
        public ConcurrentDictionary<string, IProcess> dicContext = new ConcurrentDictionary<string, IProcess>();
        /// <summary>
        /// bRuning and bCompleted are flipped together: 开始 sets running and not completed, and 结束
        /// sets the reverse.
        /// </summary>
        public bool bRuning = false;
        public bool bCompleted = true;
        /// <summary>
        /// Overall outcome of the run. 开始 sets it true, and RunNode, 分支 and 多分支 set it false on any
        /// failure. Nothing in between sets it back, so one failing node fails the whole run.
        /// </summary>
        public bool Result = false;
        /// <summary>
        /// Failure text gathered across nodes, each piece prefixed with the process name in
        /// brackets. 结束 and GetImage replace it with the success text when Result is still true.
        /// </summary>
        public string Msg = string.Empty;
        /// <summary>
        /// Elapsed milliseconds between 开始 and 结束; GetCsv writes it with two decimals.
        /// </summary>
        public double RunTime = 0;
        public DateTime StartTime = DateTime.Now;

        /// <summary>
        /// Last measured image size. It is kept between GetImage calls, so if a call finds no input
        /// image, the font sizes are computed from the previous image's height.
        /// </summary>
        HTuple ho_ImageWidth = new HTuple();
        HTuple ho_ImageHeight = new HTuple();
        /// <summary>
        /// Drawing surface for GetImage: the input image, records and outcome message are drawn
        /// here and then dumped as RecordImage.
        /// </summary>
        HWindowControl hWindowControl = new HWindowControl();
        /// <summary>
        /// Replaced by CompileMappings; UpdateInputs always uses whichever engine is current.
        /// </summary>
        ExpressionTreeMappingEngine mappingEngine = null;

        public ObservableConcurrentDictionary<string, MyCommunicators.BaseCommunicator> dicCommunicators { get; set; }
        public ObservableConcurrentDictionary<string, MyCameras.BaseCamera> dicCameras { get; set; }
        public ConcurrentDictionary<string, List<Tuple<string, string>>> dicInputsMapping { get; set; }
        public ConcurrentDictionary<string, List<string>> dicOutputsMapping { get; set; }

        public ProcessContext(ObservableConcurrentDictionary<string, MyCameras.BaseCamera> dicCameras, ObservableConcurrentDictionary<string, MyCommunicators.BaseCommunicator> dicCommunicators, ConcurrentDictionary<string, List<Tuple<string, string>>> dicInputsMapping, ConcurrentDictionary<string, List<string>> dicOutputsMapping)
        {
            this.dicCameras = dicCameras;
            this.dicCommunicators = dicCommunicators;

            this.dicInputsMapping = dicInputsMapping;
            this.dicOutputsMapping = dicOutputsMapping;

            // Starts at 1920x1080; GetImage resizes it to each input image's size.
            hWindowControl.Size = new System.Drawing.Size(1920, 1080);
            // Font size 54 equals what GetImage computes as height/20 for a 1080-pixel image.
            // GetImage sets its own font sizes before drawing in any case.
            TAlgorithm.set_display_font(hWindowControl.HalconWindow, 54, "mono", "true", "false");
            HOperatorSet.SetLineWidth(hWindowControl.HalconWindow, 5);

            InitializeMethods();
            InitializeDelegates();

            // This engine is built before any processes or mappings exist and is never given
            // dicInputsMapping, so compiled mappings come only from CompileMappings.
            this.mappingEngine = new ExpressionTreeMappingEngine(this.dicContext);
        }
        /// <summary>
        /// Call after dicContext and dicInputsMapping are filled: a fresh engine is built over the
        /// current processes and then compiles the input mappings.
        /// </summary>
        public void CompileMappings()
        {
            this.mappingEngine = new ExpressionTreeMappingEngine(this.dicContext);

            this.mappingEngine.CompileMappings(dicInputsMapping);
        }
        /// <summary>
        /// Pushes mapped values into the process's inputs; RunNode calls it just before each run.
        /// </summary>
        public void UpdateInputs(IProcess process)
        {
            this.mappingEngine.UpdateInputs(process);
        }
        /// <summary>
        /// Resolves a path of the form Name.Type.Index, where Name is a dicContext key, Type is
        /// Inputs or Outputs and Index is a parameter key. For example, "Blob1.Outputs.Area"
        /// returns Blob1's Params.Outputs["Area"]. Returns false with obj null for an empty path, a
        /// single-part path, an unknown Type or any exception.
        /// </summary>
        public bool GetValue(string map, out object obj)
        {
            obj = null;
            if (string.IsNullOrEmpty(map)) return false;

            try
            {
                string[] values = map.Split(".");
                if (values.Length > 1)
                {
                    string strName = values[0];
                    string strType = values[1];
                    // Only a three-part path has an index. With two parts, or four or more, the
                    // index is empty and the lookup below uses the empty key.
                    string strIndex = values.Length == 3 ? values[2] : "";

                    // The indexer throws for an unknown name; the catch turns that into false.
                    var dic = dicContext[strName];
                    if (dic != null && dic is IProcess process)
                    {
                        // The key alone is not enough: the process's own name must match it too.
                        if (process.strProcessName != strName) return false;

                        // The index Result reads the process's Result flag instead of a parameter,
                        // for either Type.
                        if (strIndex == "Result")
                        {
                            switch (strType)
                            {
                                case "Inputs":
                                    obj = process.Result;
                                    break;
                                case "Outputs":
                                    obj = process.Result;
                                    break;
                                default:
                                    return false;
                            }
                        }
                        else
                        {
                            switch (strType)
                            {
                                case "Inputs":
                                    obj = process.Params.Inputs[strIndex];
                                    break;
                                case "Outputs":
                                    obj = process.Params.Outputs[strIndex];
                                    break;
                                default:
                                    return false;
                            }
                        }

                        return true;
                    }
                    else return false;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                obj = null;
                return false;
            }
        }
        /// <summary>
        /// Same lookup as GetValue, with the value converted by ProcessParams.ConvertToString. The
        /// conversion runs even when the lookup failed and the value is null.
        /// </summary>
        public bool GetStringOutput(string map, out string str)
        {
            var rt = GetValue(map, out var value);
            str = ProcessParams.ConvertToString(value);
            return rt;
        }
        /// <summary>
        /// Draws the layout's input image, its record overlays and the run's outcome message onto
        /// hWindowControl, then returns the whole window as RecordImage. InputImage is the process
        /// output named by layout.InputImage. Returns false if layout is null or any step throws.
        /// </summary>
        public bool GetImage(SettingPage.Layout layout, out HObject InputImage, out HObject RecordImage)
        {
            InputImage = RecordImage = null;

            try
            {
                if (layout == null) return false;

                string strName = layout.ProcessName;

                string strInputImage = layout.InputImage;
                string strRecordImages = layout.RecordImage;

                string[] strShowImages = new string[0];

                string strText = string.Empty;
                string strImageObject = string.Empty;
                string strOutput = string.Empty;

                if (dicContext.ContainsKey(strInputImage))
                {
                    // An HObject output is used as-is; Bitmap and Mat outputs are converted, and
                    // any other type leaves InputImage null.
                    if (dicContext[strInputImage].OutputImage is HObject hobj && hobj.IsInitialized())
                        InputImage = hobj;
                    else if (dicContext[strInputImage].OutputImage is System.Drawing.Bitmap bitmap)
                    {
                        TAlgorithm.Bitmap2HObject(bitmap, out HObject obj);
                        InputImage = obj;
                    }
                    else if (dicContext[strInputImage].OutputImage is Mat mat)
                    {
                        TAlgorithm.Mat2HObject(mat, out HObject obj);
                        InputImage = obj;
                    }

                    if (InputImage != null && InputImage.IsInitialized())
                    {
                        HOperatorSet.GetImageSize(InputImage, out ho_ImageWidth, out ho_ImageHeight);
                        // Resizes only when the image size differs, for example a 2448x2048 image
                        // on the 1920x1080 window. The resize goes through Invoke, so it runs on
                        // the thread that owns the control.
                        if ((ho_ImageWidth.Length > 0 && ho_ImageWidth.TupleInt() != hWindowControl.Size.Width) || (ho_ImageHeight.Length > 0 && ho_ImageHeight.TupleInt() != hWindowControl.Size.Height))
                        {
                            hWindowControl.Invoke(
                                new Action(
                                    () =>
                                    {
                                        hWindowControl.Size = new System.Drawing.Size(ho_ImageWidth, ho_ImageHeight);
                                    }));
                        }
                    }

                    if (InputImage != null)
                        TAlgorithm.DispImage(InputImage, hWindowControl.HalconWindow);
                }

                // RecordImage holds several process names separated by semicolons, such as "A;B";
                // names not in dicContext are skipped.
                strShowImages = strRecordImages.Split(';');

                // Fonts scale with image height: a 1080-pixel image gives 1080/80 = 13 for
                // overlays and 1080/20 = 54 for the message. Heights under 80 or under 20 fall
                // back to 8 and 20.
                int size = ho_ImageHeight.I / 80 > 0 ? ho_ImageHeight.I / 80 : 8;
                int size2 = ho_ImageHeight.I / 20 > 0 ? ho_ImageHeight.I / 20 : 20;
                TAlgorithm.set_display_font(hWindowControl.HalconWindow, size, "mono", "true", "false");
                foreach (string strShowImage in strShowImages)
                {
                    if (dicContext.ContainsKey(strShowImage))
                    {
                        var record = dicContext[strShowImage].Record;
                        if (record != null)
                        {
                            // Each record is disposed right after it is drawn.
                            record.Display(hWindowControl.HalconWindow);
                            record.Dispose();
                        }
                    }
                }
                TAlgorithm.set_display_font(hWindowControl.HalconWindow, size2, "mono", "true", "false");

                // On success the message is replaced by the success text; on failure the
                // accumulated Msg is shown in red.
                if (Result)
                {
                    Msg = "运行成功";
                    HOperatorSet.SetColor(hWindowControl.HalconWindow, "green");
                }
                else
                {
                    HOperatorSet.SetColor(hWindowControl.HalconWindow, "red");
                }
                TAlgorithm.DispMsg(Msg, hWindowControl.HalconWindow, Result ? "green" : "red", 0, 0);

                // Captures everything drawn so far, at window size, as the record image.
                HOperatorSet.DumpWindowImage(out RecordImage, hWindowControl.HalconWindow);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Builds one CSV row: fixed columns for name, time, elapsed ms, result and reason, then
        /// one column per path in csv.Others resolved through GetValue. DataTitle and ResultData
        /// are filled step by step, so after an exception returns false they can hold a partial
        /// row.
        /// </summary>
        public bool GetCsv(SettingPage.CsvSetting csv, out List<string> DataTitle, out Dictionary<string, object> ResultData)
        {
            DataTitle = new string[] { "名称", "时间", "耗时", "结果", "原因" }.ToList();
            ResultData = new Dictionary<string, object>();

            try
            {
                ResultData.Add("名称", csv.ProcessName);
                // Time of day only, with hundredths of a second, preceded by an apostrophe that
                // becomes part of the value.
                ResultData.Add("时间", "'" + DateTime.Now.ToString("HH:mm:ss.ff"));
                ResultData.Add("耗时", RunTime.ToString("F2") ?? "");
                ResultData.Add("结果", Result);
                ResultData.Add("原因", Msg);

                for (int i = 0; i < csv.Others.Count; i++)
                {
                    // Column names use the index in Others, not a running count, so a path that
                    // resolves to null leaves a gap. If the second of three paths is null, the
                    // columns are 数据0 and 数据2.
                    string name = $"数据{i}";
                    string strMap = csv.Others[i];

                    GetValue(strMap, out object obj);
                    if (obj == null) continue;

                    Type type = obj.GetType();

                    switch (type)
                    {
                        // Doubles get four decimals, so 3.14159265 becomes 3.1416; every other
                        // type goes through ConvertToString.
                        case Type _ when type == typeof(double):
                            ResultData.Add(name, ((double)obj).ToString("F4"));
                            DataTitle.Add(name);
                            break;
                        default:
                            ResultData.Add(name, ProcessParams.ConvertToString(obj));
                            DataTitle.Add(name);
                            break;
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the process whose dicContext key equals the node text and reports the outcome on
        /// the node. BranchIndex is reset to 0 first. If no process matches, nothing else changes
        /// and node.Result keeps its previous value.
        /// </summary>
        void RunNode(FlowNode node)
        {
            node.BranchIndex = "0";
            string strName = node.Text;
            try
            {
                if (dicContext.TryGetValue(strName, out IProcess process) && process != null)
                {
                    // Clears the image left from the previous run, so the process does not start
                    // with it unless UpdateInputs maps one in.
                    process.InputImage = null;
                    UpdateInputs(process);

                    // A node marked Break is skipped without running its process: the node passes,
                    // and the process is given a preset result.
                    if (node.Break)
                    {
                        switch (node.Description)
                        {
                            // For T306通讯 the process is marked failed with a message, yet the node
                            // still passes, so the flow continues.
                            case "T306通讯":
                                node.BranchIndex = "0";
                                node.Result = true;
                                process.Result = false;
                                process.Msg = "T306通讯未启用";
                                break;
                            default:
                                node.BranchIndex = "0";
                                node.Result = true;
                                process.Result = true;
                                process.Msg = string.Empty;
                                break;
                        }
                    }
                    else
                    {
                        if (!process.Run())
                        {
                            node.Result = false;
                            Result = false;
                            // Appends [name]message to Msg only if that exact text is not already
                            // there, so a process that fails again within a run does not repeat
                            // its message.
                            if (!string.IsNullOrEmpty(process.Msg) && !Msg.Contains("[" + process.strProcessName + "]" + process.Msg))
                                Msg += "[" + process.strProcessName + "]" + process.Msg;
                        }
                        else node.Result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                node.Result = false;
                Result = false;
                // An exception from lookup, input mapping or Run fails both the node and the run,
                // and appends the exception message.
                Msg = Msg + "[" + strName + "]运行发生意外," + ex.Message;
            }
        }

        #region 算法

        /// <summary>
        /// Every tool node below goes through RunNode. The attribute's name must equal the key
        /// of its process in dicContext.
        /// </summary>
        [NodeAttribute("相机取图", "通讯", EArrtibuteType.Basic, "相机取图")]
        public void 相机取图(FlowNode node)
        {
            RunNode(node);
        }

        [NodeAttribute("通讯测试", "通讯", EArrtibuteType.Basic, "通讯测试")]
        public void 通讯测试(FlowNode node)
        {
            RunNode(node);
        }

        [NodeAttribute("T306通讯", "通讯", EArrtibuteType.Basic, "T306通讯")]
        public void T306通讯(FlowNode node)
        {
            RunNode(node);
        }

        [NodeAttribute("ModbusRTU", "通讯", EArrtibuteType.Basic, "ModbusRTU")]
        public void ModbusRTU(FlowNode node)
        {
            RunNode(node);
        }

        [NodeAttribute("ModbusTCP", "通讯", EArrtibuteType.Basic, "ModbusTCP")]
        public void ModbusTCP(FlowNode node)
        {
            RunNode(node);
        }

        [NodeAttribute("模板匹配工具", "算法", EArrtibuteType.Basic, "模板匹配工具")]
        public void 模板匹配工具(FlowNode node) 
        {
            RunNode(node);
        }

        [NodeAttribute("多模板匹配工具", "算法", EArrtibuteType.Basic, "多模板匹配工具")]
        public void 多模板匹配工具(FlowNode node) 
        {
            RunNode(node);
        }

        [NodeAttribute("斑点工具", "算法", EArrtibuteType.Basic, "斑点工具")]
        public void 斑点工具(FlowNode node)
        {
            RunNode(node);
        }

        [NodeAttribute("读码工具", "算法", EArrtibuteType.Basic, "读码工具")]
        public void 读码工具(FlowNode node)
        {
            RunNode(node);
        }

        [NodeAttribute("找线工具", "算法", EArrtibuteType.Basic, "找线工具")]
        public void 找线工具(FlowNode node) 
        {
            RunNode(node);
        }

        [NodeAttribute("找弧工具", "算法", EArrtibuteType.Basic, "找弧工具")]
        public void 找弧工具(FlowNode node) 
        {
            RunNode(node);
        }

        [NodeAttribute("OpenCvSharp_模板匹配工具", "OpenCvSharp算法", EArrtibuteType.Basic, "OpenCvSharp_模板匹配工具")]
        public void OpenCvSharp_模板匹配工具(FlowNode node) 
        {
            RunNode(node);
        }

        [NodeAttribute("OpenCvSharp_斑点工具", "OpenCvSharp算法", EArrtibuteType.Basic, "OpenCvSharp_斑点工具")]
        public void OpenCvSharp_斑点工具(FlowNode node) 
        {
            RunNode(node);
        }

        [NodeAttribute("OpenCvSharp_找线工具", "OpenCvSharp算法", EArrtibuteType.Basic, "OpenCvSharp_找线工具")]
        public void OpenCvSharp_找线工具(FlowNode node) 
        {
            RunNode(node);
        }

        [NodeAttribute("单图像处理工具", "图像处理工具", EArrtibuteType.Basic, "单图像处理工具")]
        public void 单图像处理工具(FlowNode node) 
        {
            RunNode(node);
        }

        [NodeAttribute("点云转换工具", "图像处理工具", EArrtibuteType.Basic, "点云转换工具")]
        public void 点云转换工具(FlowNode node) 
        {
            RunNode(node);
        }

        [NodeAttribute("畸变矫正工具", "图像处理工具", EArrtibuteType.Basic, "畸变矫正工具")]
        public void 畸变矫正工具(FlowNode node)
        {
            RunNode(node);
        }

        [NodeAttribute("YOLO推理工具", "深度学习", EArrtibuteType.Basic, "YOLO推理工具")]
        public void YOLO推理工具(FlowNode node)
        {
            RunNode(node);
        }

        [NodeAttribute("TensorRT推理工具", "深度学习", EArrtibuteType.Basic, "TensorRT推理工具")]
        public void TensorRT推理工具(FlowNode node) 
        {
            RunNode(node);
        }

        [NodeAttribute("字符识别工具", "深度学习", EArrtibuteType.Basic, "字符识别工具")]
        public void 字符识别工具(FlowNode node) 
        {
            RunNode(node);
        }

        [NodeAttribute("VisionPro_Tool", "自定义工具", EArrtibuteType.Basic, "VisionPro_Tool")]
        public void VisionPro_Tool(FlowNode node) 
        {
            RunNode(node);
        }

        [NodeAttribute("图标检查工具", "自定义工具", EArrtibuteType.Basic, "图标检查工具")]
        public void 图标检查工具(FlowNode node) 
        {
            RunNode(node);
        }

        [NodeAttribute("端口测试工具", "自定义工具", EArrtibuteType.Basic, "端口测试工具")]
        public void 端口测试工具(FlowNode node) 
        {
            RunNode(node);
        }

        [NodeAttribute("偏色检查工具", "自定义工具", EArrtibuteType.Basic, "偏色检查工具")]
        public void 偏色检查工具(FlowNode node) 
        {
            RunNode(node);
        }

        [NodeAttribute("屏幕检查工具", "自定义工具", EArrtibuteType.Basic, "屏幕检查工具")]
        public void 屏幕检查工具(FlowNode node) 
        {
            RunNode(node);
        }

        [NodeAttribute("工序检查工具", "自定义工具", EArrtibuteType.Basic, "工序检查工具")]
        public void 工序检查工具(FlowNode node) 
        {
            RunNode(node);
        }

        [NodeAttribute("转产检查工具", "自定义工具", EArrtibuteType.Basic, "转产检查工具")]
        public void 转产检查工具(FlowNode node) 
        {
            RunNode(node);
        }

        [NodeAttribute("脚本", "工具", EArrtibuteType.Basic, "脚本")]
        public void 脚本(FlowNode node) 
        {
            RunNode(node);
        }

        [NodeAttribute("创建绘制工具", "工具", EArrtibuteType.Basic, "创建绘制工具")]
        public void 创建绘制工具(FlowNode node) 
        {
            RunNode(node);
        }

        [NodeAttribute("创建固定跟随", "工具", EArrtibuteType.Basic, "创建固定跟随")]
        public void 创建固定跟随(FlowNode node) 
        {
            RunNode(node);
        }

        [NodeAttribute("创建线段工具", "工具", EArrtibuteType.Basic, "创建线段工具")]
        public void 创建线段工具(FlowNode node) 
        {
            RunNode(node);
        }

        [NodeAttribute("创建垂线工具", "工具", EArrtibuteType.Basic, "创建垂线工具")]
        public void 创建垂线工具(FlowNode node) 
        {
            RunNode(node);
        }

        [NodeAttribute("线线交点工具", "工具", EArrtibuteType.Basic, "线线交点工具")]
        public void 线线交点工具(FlowNode node) 
        {
            RunNode(node);
        }

        [NodeAttribute("延时", "工具", EArrtibuteType.Basic, "延时")]
        public void 延时(FlowNode node) 
        {
            RunNode(node);
        }

        #endregion

        #region 逻辑处理

        /// <summary>
        /// Resets the run state: start time, zero elapsed time, Result true, the running flags and
        /// an empty Msg. It also clears the window and sets green as the draw color.
        /// </summary>
        [NodeAttribute("开始", "控制", EArrtibuteType.Logic, "开始")]
        public override void 开始(FlowNode node) 
        {
            StartTime = DateTime.Now;
            RunTime = 0;
            Result = true;
            bRuning = true;
            bCompleted = false;
            Msg = string.Empty;
            HOperatorSet.ClearWindow(hWindowControl.HalconWindow);
            HOperatorSet.SetColor(hWindowControl.HalconWindow, "green");
        }

        /// <summary>
        /// Marks the run complete and sets the success text if no node failed. It stores the
        /// elapsed time in ms, so RunTime is 250 if 250 ms passed since 开始.
        /// </summary>
        [NodeAttribute("结束", "控制", EArrtibuteType.Logic, "结束")]
        public override void 结束(FlowNode node) 
        {
            bRuning = false;
            bCompleted = true;
            if (Result) Msg = "运行成功";
            RunTime = (DateTime.Now - StartTime).TotalMilliseconds;
        }

        /// <summary>
        /// Branch driven by a ScriptTool: runs the tool through RunNode, then picks the first
        /// output whose value converts to true. For example, Branch0 false and Branch1 true gives
        /// BranchIndex 1. Unlike RunNode, failures here overwrite Msg instead of appending to it.
        /// </summary>
        [NodeAttribute("分支", "控制", EArrtibuteType.Logic, "分支")]
        public override void 分支(FlowNode node)   //分支
        {
            string strName = node.Text;
            // The default of -1 stays if the process is missing or is not a ScriptTool.
            node.BranchIndex = "-1";
            node.Result = true;
            try
            {
                if (dicContext.TryGetValue(strName, out IProcess process) && process is ScriptTool tool)
                {
                    if(node.Break)
                    {
                        node.BranchIndex = "0";
                        node.Result = true;
                        tool.Result = true;
                        tool.Msg = string.Empty;
                    }
                    else
                    {
                        // Needs at least two outputs; with fewer, the node fails without running
                        // the tool.
                        if (tool.Params.Outputs.Count >= 2)
                        {
                            // RunNode resets BranchIndex to 0, so when no branch output is true,
                            // the node fails with BranchIndex 0, not -1.
                            RunNode(node);
                            if (!tool.Result)
                            {
                                node.Result = false;
                                Result = false;
                                Msg = "[" + strName + "]" + tool.Msg;
                            }
                            for (int i = 0; i < tool.Params.Outputs.Count; i++)
                            {
                                // Outputs are looked up by the name Branch plus i, for i from 0 to
                                // the output count minus one, so the tool's outputs are expected
                                // to be named Branch0 upward.
                                if (tool.Params.Outputs["Branch" + i] != null && Convert.ToBoolean(tool.Params.Outputs["Branch" + i]))
                                {
                                    node.BranchIndex = i.ToString();
                                    return;
                                }
                            }

                            node.Result = false;
                            Result = false;
                            Msg = "[" + strName + "]无满足条件的分支";
                        }
                        else
                        {
                            node.Result = false;
                            Result = false;
                            Msg = "[" + strName + "]分支数量不为2";
                        }
                    }
                }
                else
                {
                    node.Result = false;
                    Result = false;
                }
            }
            catch (Exception ex)
            {
                node.Result = false;
                Result = false;
                Msg = "[" + strName + "]运行发生意外," + ex.Message;
            }
        }

        /// <summary>
        /// Same as 分支, but it accepts a tool with a single output. A Break node returns branch 0
        /// before the process is even looked up, leaving the tool's Result and Msg untouched.
        /// </summary>
        [NodeAttribute("多分支", "控制", EArrtibuteType.Logic, "多分支")]
        public override void 多分支(FlowNode node)   //多分支
        {
            if (node.Break)
            {
                node.BranchIndex = "0";
                node.Result = true;
                return;
            }

            string strName = node.Text;
            node.BranchIndex = "-1";
            node.Result = true;
            try
            {
                if (dicContext.TryGetValue(strName, out IProcess process) && process is ScriptTool tool)
                {
                    if(node.Break)
                    {
                        node.BranchIndex = "0";
                        node.Result = true;
                        tool.Result = true;
                        tool.Msg = string.Empty;
                    }
                    else
                    {
                        if (tool.Params.Outputs.Count >= 1)
                        {
                            RunNode(node);
                            if (!tool.Result)
                            {
                                node.Result = false;
                                Result = false;
                                Msg = "[" + strName + "]" + tool.Msg;
                            }
                            for (int i = 0; i < tool.Params.Outputs.Count; i++)
                            {
                                if (tool.Params.Outputs["Branch" + i] != null && Convert.ToBoolean(tool.Params.Outputs["Branch" + i]))
                                {
                                    node.BranchIndex = i.ToString();
                                    return;
                                }
                            }

                            node.Result = false;
                            Result = false;
                            Msg = "[" + strName + "]无满足条件的分支";
                        }
                        else
                        {
                            node.Result = false;
                            Result = false;
                            Msg = "[" + strName + "]多分支数量小于1";
                        }
                    }
                }
                else
                {
                    node.Result = false;
                    Result = false;
                }
            }
            catch (Exception ex)
            {
                node.Result = false;
                Result = false;
                Msg = "[" + strName + "]运行发生意外," + ex.Message;
            }
        }

        #endregion
        /// <summary>
        /// Sets the window to the last size GetImage measured, called directly rather than through
        /// Invoke.
        /// </summary>
        void ResizeWindowToImage()
        {
            hWindowControl.Size = new System.Drawing.Size(ho_ImageWidth, ho_ImageHeight);
        }
    }
}
