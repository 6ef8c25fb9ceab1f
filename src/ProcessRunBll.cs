/*
 * Runs and persists one inspection flow identified by Name. Load reads the input and output
 * mapping JSON files, builds a ProcessContext around the shared cameras, communicators and those
 * two mapping dictionaries, and loads the node layout into a FlowPanel. It then turns every node
 * into a step object chosen by reflection from the node's description. Run executes the panel,
 * counts OK/NG results and publishes the outcome to IProcess.dicGlobalVars. Rename, Remove,
 * UpdataInputsAndOutputs and the Save methods keep the step dictionary, the mappings and the files
 * in step, and each recompiles the context's mappings. Most members dereference ProcessContext or
 * nodesControl, so Load must succeed first.
 */
using HalconDotNet;
using MyCameras;
using MyCommunicators;
using MyFlowNode;
using MyProcesses;
using MyProcesses.Alogrithms.VisionPro;
using MyProcesses.Cameras;
using MyProcesses.Communicators;
using MyProcesses.Processes;
using MyVision.Forms.Pages;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using OpenCvSharp;
using Serilog;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using SettingPage = MyVision.Forms.Pages.SettingPage;

namespace MyVision
{
    public class ProcessRunBll
    {
        //日志
        public Action<string, LogInfoType>? LogInfo;
        /// <summary>
        /// Pass/fail counters kept as doubles so Rate_OK divides without integer truncation. Run
        /// increments them and ClearTotal resets them.
        /// </summary>
        private double total_OK = 0;
        private double total_NG = 0;
        /// <summary>
        /// Maps a node description to the full type name of the step class to create. The two fixed
        /// prefixes (camera capture and communication test) are checked first, then the registered
        /// process prefixes. AddStep later branches on whether the returned name contains "Cameras"
        /// or "Communicators".
        /// </summary>
        public static string Node2ToolClassName(string NodeName)
        {
            if (NodeName.StartsWith("相机取图"))
            {
                return typeof(CameraConfig).ToString(); // 类名
            }
            else if (NodeName.StartsWith("通讯测试"))
            {
                return typeof(CommunicatorConfig).ToString();
            }
            else
            {
                // The first dictionary entry whose key is a prefix of the node name wins, so with
                // overlapping keys the result depends on the enumeration order of dicProcesses.
                foreach (var p in IProcess.dicProcesses)
                {
                    if (NodeName.StartsWith(p.Key))
                        return p.Value.ToString();
                }
                // No match gives an empty class name. AddStep then creates no step object for the
                // node, yet still logs the step as added and returns true.
                return string.Empty;
            }
        }
        /// <summary>
        /// Like bCompleted, Result and Msg, this forwards to ProcessContext. It reads as false and
        /// ignores writes until Load has created the context.
        /// </summary>
        public bool bRuning
        {
            get
            {
                if (ProcessContext == null) return false;
                return ProcessContext.bRuning;
            }
            set
            {
                if (ProcessContext == null) return;
                ProcessContext.bRuning = value;
            }
        }
        public bool bCompleted
        {
            get
            {
                if (ProcessContext == null) return false;
                return ProcessContext.bCompleted;
            }
            set
            {
                if (ProcessContext == null) return;
                ProcessContext.bCompleted = value;
            }
        }
        public bool Result
        {
            get
            {
                if (ProcessContext == null) return false;
                return ProcessContext.Result;
            }
            set
            {
                if (ProcessContext == null) return;
                ProcessContext.Result = value;
            }
        }

        public string Msg
        {
            get
            {
                // The fallback text means "run failed", so a flow that was never loaded reports
                // failure instead of an empty message.
                if (ProcessContext == null) return "运行失败";
                return ProcessContext.Msg;
            }
            set
            {
                if (ProcessContext == null) return;
                ProcessContext.Msg = value;
            }
        }

        /// <summary>
        /// Created only in Load, together with nodesControl. Every member that calls it directly,
        /// without a null check, throws a NullReferenceException before a successful Load.
        /// </summary>
        ProcessContext? ProcessContext = null;
        public string Name = string.Empty;
        public double RunTime = 0;
        /// <summary>
        /// The flow's node graph. It is built on ProcessContext and is used by Load, Save, AddStep
        /// and Run.
        /// </summary>
        public FlowPanel nodesControl = null;
        public bool GetImage(SettingPage.Layout layout, out HObject InputImage, out HObject RecordImage)
        {
            // No null guard here: calling this before Load throws instead of returning false.
            return ProcessContext.GetImage(layout, out InputImage, out RecordImage);
        }
        public bool GetImage(out HObject InputImage, out HObject RecordImage)
        {
            InputImage = null;
            RecordImage = null;
            // Uses the first layout whose ProcessName equals this flow's Name. If none matches,
            // both images stay null and the method returns false.
            foreach (var i in GlobalVar.dicLayout)
            {
                if (i.Value.ProcessName == Name)
                    return ProcessContext.GetImage(i.Value, out InputImage, out RecordImage);
            }
            return false;
        }
        public bool GetCsv(SettingPage.CsvSetting csv, out List<string> DataTitle, out Dictionary<string, object> ResultData)
        {
            return ProcessContext.GetCsv(csv, out DataTitle, out ResultData);
        }
        public bool GetOutput(string map, out object obj)
        {
            return ProcessContext.GetValue(map, out obj);
        }
        public bool GetStringOutput(string map, out string str)
        {
            var ret = GetOutput(map, out var obj);
            // The conversion runs even when the lookup failed, so check the return value before
            // trusting str.
            str = ProcessParams.ConvertToString(obj);
            return ret;
        }
        public bool GetBooleanOutput(string map, out bool ret)
        {
            try
            {
                var ret0 = GetOutput(map, out var obj);
                if (!ret0)
                {
                    ret = false;
                    return ret;
                }
                // Convert.ToBoolean accepts bool values, numbers (nonzero gives true) and the
                // strings "true"/"false". A string such as "1" throws FormatException and ends in
                // the catch, so ret is false. A found value of null converts to false while the
                // method still returns true.
                ret = Convert.ToBoolean(obj);
                return true;
            }
            catch
            {
                ret = false;
                return ret;
            }
        }
        public ConcurrentDictionary<string, IProcess> GetSteps()
        {
            // When the context holds no dictionary, a fresh empty one is returned, so anything
            // added to that result is not kept.
            if (ProcessContext.dicContext == null) return new ConcurrentDictionary<string, IProcess>();
            return ProcessContext.dicContext;
        }
        public ObservableConcurrentDictionary<string, BaseCommunicator> dicCommunicators { get; set; }
        public ObservableConcurrentDictionary<string, BaseCamera> dicCameras { get; set; }

        /// <summary>
        /// Key is a step name. Each tuple pairs a target input path "step.Inputs.param" with its
        /// source path "view.io.param". An empty source means the input is not wired.
        /// </summary>
        public ConcurrentDictionary<string, List<Tuple<string, string>>> dicInputsMapping = new();
        /// <summary>
        /// Key is a step name. The value lists that step's output paths, in the form
        /// "step.Outputs.name".
        /// </summary>
        public ConcurrentDictionary<string, List<string>> dicOutputsMapping = new();
        /// <summary>
        /// For a flow named "Main" this is GlobalVar.allProcessPath + "Main\default.nds". The two
        /// JSON paths below sit in the same folder.
        /// </summary>
        public string allProcessPath => GlobalVar.allProcessPath + Name + @"\" + "default.nds";
        public string allProcessInputsSettingPath => GlobalVar.allProcessPath + Name + @"\" + "A_ProcessInputs.json";
        public string allProcessOutputsSettingPath => GlobalVar.allProcessPath + Name + @"\" + "A_ProcessOutputs.json";
        /// <summary>
        /// Leaves dicCameras and dicCommunicators null, so camera and communicator steps cannot be
        /// created until those properties are set.
        /// </summary>
        public ProcessRunBll()
        {
        }
        public ProcessRunBll(string Name, ObservableConcurrentDictionary<string, BaseCamera> dicCameras, ObservableConcurrentDictionary<string, BaseCommunicator> dicCommunicators)
        {
            this.Name = Name;
            this.dicCameras = dicCameras;
            this.dicCommunicators = dicCommunicators;
        }
        public bool Load(out string msg)
        {
            try
            {
                // Mappings are loaded before the context is built. LoadInputs and LoadOutputs
                // replace the dictionary instances, and the context must be given the instances
                // that are finally in use.
                if (!LoadInputs())
                {
                    msg = "加载输入失败";
                    return false;
                }
                if (!LoadOutputs())
                {
                    msg = "加载输出失败";
                    return false;
                }
                if (!allProcessPath.Contains(".nds"))
                {
                    msg = "文件路径不完整";
                    return false;
                }
                // The context holds the same dictionary objects as this instance. Any later
                // replacement of a mapping dictionary must assign both sides, as Rename does.
                ProcessContext = new ProcessContext(dicCameras, dicCommunicators, dicInputsMapping, dicOutputsMapping);
                nodesControl = new FlowPanel(ProcessContext);
                if (!File.Exists(allProcessPath))
                {
                    // A missing layout file is created by saving the current, still empty, state.
                    // The message is then overwritten, but loading carries on and returns true.
                    Save(out msg);
                    msg = "文件不存在,创建默认布局";
                }
                else
                {
                    // The bytes are read only so the corrupt-file message can report the file
                    // length.
                    var bytes = File.ReadAllBytes(allProcessPath);
                    try
                    {
                        nodesControl.Load(allProcessPath);
                    }
                    catch
                    {
                        msg = "文件损坏,长度为" + bytes.Length;
                        return false;
                    }
                }
                // Text is used as the step's name and Description as the tool type. A node that
                // fails to become a step is logged, and loading continues.
                foreach (var i in nodesControl.GetAllNodes().Values)
                {
                    var processname = i.Text;
                    var nodeK = i.Description;
                    var classname = Node2ToolClassName(nodeK);
                    // Each step's settings live beside the layout, at "<flow folder>\<step
                    // name>.json".
                    var path = GlobalVar.allProcessPath + Name + @"\" + processname + ".json";
                    if (!AddStep(Name, processname, classname, path))
                        LogInfo?.Invoke(string.Format("流程[{0}]添加\"{1}\"失败", Name, processname), LogInfoType.ERROR);
                }
                msg = "加载布局成功";
                // Called after every step has registered its default mappings, so the context is
                // compiled against the complete set.
                CompileMappings();
                return true;
            }
            catch
            {
                msg = "加载布局失败";
                return false;
            }
        }
        public bool Save(out string msg)
        {
            try
            {
                if (!SaveInputs())
                {
                    msg = "保存输入失败";
                    return false;
                }
                if (!SaveOutputs())
                {
                    msg = "保存输出失败";
                    return false;
                }
                var dicProcessS = GetSteps();
                foreach (var i in dicProcessS.Values)
                {
                    var path = GlobalVar.allProcessPath + Name + @"\" + i.strProcessName + ".json";
                    // Each step receives only the flow folder. A failure is logged with NOSHOW and
                    // does not stop the layout from being saved.
                    if (!i.Save(Path.GetDirectoryName(path)))
                        LogInfo?.Invoke(string.Format("流程[{0}]保存步骤\"{1}\"失败", Name, i.strProcessName), LogInfoType.NOSHOW);
                }
                if (nodesControl.Save(allProcessPath)) { msg = "保存布局成功"; return true; }
                else { msg = "保存布局失败"; return false; }
            }
            catch
            {
                msg = "保存布局失败";
                return false;
            }
        }
        public bool LoadInputs()
        {
            try
            {
                if (!allProcessInputsSettingPath.Contains(".json"))
                {
                    Debug.WriteLine("文件路径不完整");
                    return false;
                }
                if (!File.Exists(allProcessInputsSettingPath))
                {
                    Debug.WriteLine("文件不存在创建空文件");
                    SaveInputs();
                    return true;
                }
                // The file is made visible for reading and hidden again afterwards, so it stays
                // hidden on disk between runs.
                if (File.Exists(allProcessInputsSettingPath)) File.SetAttributes(allProcessInputsSettingPath, File.GetAttributes(allProcessInputsSettingPath) & ~FileAttributes.Hidden);
                string json = string.Empty;
                using (StreamReader sr = new StreamReader(allProcessInputsSettingPath, Encoding.UTF8))
                {
                    json = sr.ReadToEnd();
                    sr.Close();
                }
                // Replaces the dictionary object, which is why Load builds ProcessContext only
                // after this has run.
                dicInputsMapping = JsonConvert.DeserializeObject<ConcurrentDictionary<string, List<Tuple<string, string>>>>(json);
                if (File.Exists(allProcessInputsSettingPath))
                {
                    System.IO.FileInfo file = new System.IO.FileInfo(allProcessInputsSettingPath);
                    file.Attributes = file.Attributes | System.IO.FileAttributes.Hidden;
                }
                // JSON that deserializes to null, such as a file containing only "null", leaves
                // the field null and makes Load report an input failure.
                if (dicInputsMapping == null) return false;
                // Writes the data back at once, which normalizes the file to the indented
                // camelCase form SaveInputs produces.
                SaveInputs();
                return true;
            }
            catch
            {
                return false;
            }
        }
        public bool SaveInputs()
        {
            // CamelCase applies to object property names, such as the tuples' Item1 and Item2.
            // Dictionary keys, the step names, are written unchanged.
            var settings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                ContractResolver = new DefaultContractResolver
                {
                    NamingStrategy = new CamelCaseNamingStrategy()
                }
            };

            string json = JsonConvert.SerializeObject(dicInputsMapping, settings);
            //  判断路径是否存在
            if (!Directory.Exists(Path.GetDirectoryName(allProcessInputsSettingPath)))
            {
                // A failure to create the folder is ignored here. File.WriteAllText then throws,
                // and that exception reaches the caller because this method has no catch.
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(allProcessInputsSettingPath));
                }
                catch (Exception)
                {
                }
            }
            // The Hidden attribute is cleared first because File.WriteAllText cannot overwrite a
            // hidden file and throws UnauthorizedAccessException.
            if (File.Exists(allProcessInputsSettingPath)) File.SetAttributes(allProcessInputsSettingPath, File.GetAttributes(allProcessInputsSettingPath) & ~FileAttributes.Hidden);
            File.WriteAllText(allProcessInputsSettingPath, json, Encoding.UTF8);
            if (File.Exists(allProcessInputsSettingPath))
            {
                FileInfo file = new FileInfo(allProcessInputsSettingPath);
                file.Attributes = file.Attributes | FileAttributes.Hidden;
            }
            // Does nothing on the first Load, because ProcessContext does not exist yet.
            CompileMappings();
            return true;
        }
        /// <summary>
        /// Mirrors LoadInputs for the output mapping file, with the same unhide, read, rehide and
        /// rewrite sequence.
        /// </summary>
        public bool LoadOutputs()
        {
            try
            {
                if (!allProcessOutputsSettingPath.Contains(".json"))
                {
                    Debug.WriteLine("文件路径不完整");
                    return false;
                }
                if (!File.Exists(allProcessOutputsSettingPath))
                {
                    Debug.WriteLine("文件不存在创建空文件");
                    SaveOutputs();
                    return true;
                }
                if (File.Exists(allProcessOutputsSettingPath)) File.SetAttributes(allProcessOutputsSettingPath, File.GetAttributes(allProcessOutputsSettingPath) & ~FileAttributes.Hidden);
                string json = string.Empty;
                using (StreamReader sr = new StreamReader(allProcessOutputsSettingPath, Encoding.UTF8))
                {
                    json = sr.ReadToEnd();
                    sr.Close();
                }
                dicOutputsMapping = JsonConvert.DeserializeObject<ConcurrentDictionary<string, List<string>>>(json);
                if (File.Exists(allProcessOutputsSettingPath))
                {
                    System.IO.FileInfo file = new System.IO.FileInfo(allProcessOutputsSettingPath);
                    file.Attributes = file.Attributes | System.IO.FileAttributes.Hidden;
                }
                if (dicOutputsMapping == null) return false;
                SaveOutputs();
                return true;
            }
            catch
            {
                return false;
            }
        }
        public bool SaveOutputs()
        {
            var settings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                ContractResolver = new DefaultContractResolver
                {
                    NamingStrategy = new CamelCaseNamingStrategy()
                }
            };

            string json = JsonConvert.SerializeObject(dicOutputsMapping, settings);
            //  判断路径是否存在
            if (!Directory.Exists(Path.GetDirectoryName(allProcessOutputsSettingPath)))
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(allProcessOutputsSettingPath));
                }
                catch (Exception)
                {
                }
            }
            if (File.Exists(allProcessOutputsSettingPath)) File.SetAttributes(allProcessOutputsSettingPath, File.GetAttributes(allProcessOutputsSettingPath) & ~FileAttributes.Hidden);
            File.WriteAllText(allProcessOutputsSettingPath, json, Encoding.UTF8);
            if (File.Exists(allProcessOutputsSettingPath))
            {
                FileInfo file = new FileInfo(allProcessOutputsSettingPath);
                file.Attributes = file.Attributes | FileAttributes.Hidden;
            }
            CompileMappings();
            return true;
        }
        /// <summary>
        /// Creates a step object by reflection from ClassName, loads its settings from ProcessPath,
        /// names it ProcessName and registers it through AddInputsAndOutputs. Any exception is
        /// written to Debug output and turned into false.
        /// </summary>
        public bool AddStep(string Name, string ProcessName, string ClassName, string ProcessPath)
        {
            try
            {
                // Steps are stored in the context held by nodesControl, so Load must have created
                // the panel first.
                if (nodesControl == null || nodesControl.Context == null || nodesControl.Context is not MyVision.ProcessContext) { return false; }
                // Step names are unique within a flow. A duplicate is rejected with a warning, and
                // the existing step is kept.
                if ((nodesControl.Context as ProcessContext).dicContext.ContainsKey(ProcessName))
                {
                    LogInfo?.Invoke(string.Format("流程[{0}]已存在步骤[{1}]添加失败", Name, ProcessName), LogInfoType.WARN);
                    return false;
                }
                // The branch is chosen by substring of the type name. Camera and communicator
                // configurations need the shared device collections passed to their constructor,
                // and other tools use a parameterless constructor.
                if (ClassName.Contains("Cameras"))
                {
                    var TypeH = IProcess.GetExecutingAssembly().GetType(ClassName);
                    if (TypeH == null)
                    {
                        Debug.WriteLine("Class not found.");
                        return false;
                    }
                    // dicCameras.Items becomes the single constructor argument. A result that is
                    // not a CameraConfig becomes null and fails the step.
                    var Object = Activator.CreateInstance(TypeH, new object[] { dicCameras.Items }) as CameraConfig;
                    if (Object == null)
                    {
                        Debug.WriteLine("Cameras not found.");
                        return false;
                    }
                    Object.Load(ProcessPath);
                    Object.strProcessName = ProcessName;
                    AddInputsAndOutputs(Object.strProcessName, Object);
                }
                else if (ClassName.Contains("Communicators"))
                {
                    var TypeC = IProcess.GetExecutingAssembly().GetType(ClassName);
                    if (TypeC == null)
                    {
                        Debug.WriteLine("Class not found.");
                        return false;
                    }
                    var Object = Activator.CreateInstance(TypeC, new object[] { dicCommunicators.Items }) as CommunicatorConfig;
                    if (Object == null)
                    {
                        Debug.WriteLine("Communicators not found.");
                        return false;
                    }
                    Object.Load(ProcessPath);
                    Object.strProcessName = ProcessName;
                    AddInputsAndOutputs(Object.strProcessName, Object);
                }
                else if (!string.IsNullOrEmpty(ClassName))
                {
                    // Types are looked up only in the assembly returned by
                    // IProcess.GetExecutingAssembly, so a class from any other assembly is
                    // reported as not found.
                    var TypeP = IProcess.GetExecutingAssembly().GetType(ClassName);
                    if (TypeP == null)
                    {
                        Debug.WriteLine("Class not found.");
                        return false;
                    }
                    var Object = Activator.CreateInstance(TypeP) as IProcess;
                    if (Object == null)
                    {
                        Debug.WriteLine("IProcess not found.");
                        return false;
                    }
                    Object.Load(ProcessPath);
                    Object.strProcessName = ProcessName;
                    if (Object is ScriptTool sc)
                    {
                        // A script step always ends up with at least two outputs. With none,
                        // Branch0 (true) and Branch1 (false) are both added; with one, only
                        // Branch1 is added.
                        if (sc.Params.Outputs.Count <= 0) sc.Params.Outputs.Add("Branch0", true);
                        if (sc.Params.Outputs.Count <= 1) sc.Params.Outputs.Add("Branch1", false);
                    }
                    AddInputsAndOutputs(Object.strProcessName, Object);
                }
                LogInfo?.Invoke(string.Format("流程[{0}]添加步骤[{1}]", Name, ProcessName), LogInfoType.INFO);
                return true;
            }
            catch (Exception ex)
            {
                Debug.WriteLine("AddProcessToList失败,原因是" + ex.Message);
                return false;
            }
        }
        public void AddInputsAndOutputs(string name, IProcess obj)
        {
            try
            {
                // Any exception in this method is swallowed, so a failed registration leaves no
                // trace in the log.
                if (obj == null) return;
                if (nodesControl.Context == null || nodesControl.Context is not MyVision.ProcessContext) return;
                (nodesControl.Context as ProcessContext).dicContext.TryAdd(name, obj);
                if (obj is IProcess lc)
                {
                    // Defaults are seeded only for a step that has no entry, so mappings read from
                    // the JSON keep their wired sources. For step "Blob" with input "Threshold"
                    // this adds ("Blob.Inputs.Image","") and ("Blob.Inputs.Threshold","").
                    if (!dicInputsMapping.ContainsKey(name))
                    {
                        dicInputsMapping.TryAdd(name, new List<Tuple<string, string>>());
                        dicInputsMapping[name].Add(new Tuple<string, string>(name + ".Inputs." + "Image", ""));
                        foreach (var i in lc.Params.Inputs) dicInputsMapping[name].Add(new Tuple<string, string>(name + ".Inputs." + i.Name, ""));
                    }
                    // Every step gets Image and Result outputs ahead of the outputs declared in
                    // its parameters.
                    if (!dicOutputsMapping.ContainsKey(name))
                    {
                        dicOutputsMapping.TryAdd(name, new List<string>());
                        dicOutputsMapping[name].Add(name + ".Outputs." + "Image");
                        dicOutputsMapping[name].Add(name + ".Outputs." + "Result");
                        foreach (var i in lc.Params.Outputs) dicOutputsMapping[name].Add(name + ".Outputs." + i.Name);
                    }
                    CompileMappings();
                }
            }
            catch
            {
            }

        }
        public void CompileMappings()
        {
            try
            {
                if (ProcessContext != null)
                {
                    ProcessContext.CompileMappings();
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Reconciles a step's stored mappings with its current parameters. Missing entries are
        /// added with an empty source, existing entries keep their source, and entries under the
        /// step's own prefix that are no longer expected are dropped.
        /// </summary>
        public void UpdataInputsAndOutputs(string name, IProcess process)
        {
            if (process == null) return;

            var expectedInputs = process.Params.Inputs.Select(i => $"{name}.Inputs.{i.Name}").ToList();
            var expectedOutputs = process.Params.Outputs.Select(o => $"{name}.Outputs.{o.Name}").ToList();

            var firstInputs = new List<string> { $"{name}.Inputs.Image" };
            var firstOutputs = new List<string> { $"{name}.Outputs.Image", $"{name}.Outputs.Result" };

            // The Image input and the Image and Result outputs are always expected, whatever the
            // parameters declare.
            var allExpectedInputs = expectedInputs.Concat(firstInputs).Distinct().ToHashSet();
            var allExpectedOutputs = expectedOutputs.Concat(firstOutputs).Distinct().ToHashSet();

            if (!dicInputsMapping.ContainsKey(name)) dicInputsMapping.TryAdd(name, new List<Tuple<string, string>>());

            foreach (var inputName in allExpectedInputs)
            {
                if (!dicInputsMapping[name].Any(x => x.Item1 == inputName))
                {
                    dicInputsMapping[name].Add(new Tuple<string, string>(inputName, ""));
                }
            }
            // Example: step "S" has stored inputs Image, A and X, and its parameters now declare A
            // and B. S.Inputs.B is added, A keeps its source, and S.Inputs.X is removed. Entries
            // without the "S.Inputs." prefix are left alone.
            dicInputsMapping[name].RemoveAll(mapping => mapping.Item1.StartsWith($"{name}.Inputs.") && !allExpectedInputs.Contains(mapping.Item1));

            if (!dicOutputsMapping.ContainsKey(name)) dicOutputsMapping.TryAdd(name, new List<string>());
            foreach (var expectedOutput in allExpectedOutputs)
            {
                if (!dicOutputsMapping[name].Contains(expectedOutput))
                {
                    dicOutputsMapping[name].Add(expectedOutput);
                }
            }
            dicOutputsMapping[name].RemoveAll(outputName => outputName.StartsWith($"{name}.Outputs.") && !allExpectedOutputs.Contains(outputName));
            CompileMappings();
        }
        /// <summary>
        /// Removes a step from the context and deletes both of its mapping entries, then rewrites
        /// both JSON files. It returns false for an unknown name or a null step.
        /// </summary>
        public bool Remove(string ProcessName)
        {
            try
            {
                if (ProcessContext == null) return false;
                var dicProcessS = GetSteps();
                if (!dicProcessS.ContainsKey(ProcessName)) return false;
                if (dicProcessS[ProcessName] == null) return false;
                // The step's own strProcessName is used as the key for all three dictionaries, not
                // the ProcessName argument.
                var key = dicProcessS[ProcessName].strProcessName;
                // A VisionPro step is closed before it is dropped from the dictionary.
                if (dicProcessS[ProcessName] is VisionProTool vis) vis.Close();
                if (dicProcessS[ProcessName] != null)
                {
                    if (!string.IsNullOrEmpty(key))
                    {
                        dicInputsMapping.TryRemove(key, out _);
                        dicOutputsMapping.TryRemove(key, out _);
                        if (dicProcessS.TryRemove(key, out _))
                            LogInfo?.Invoke(string.Format("流程[{0}]移除步骤[{1}]", Name, key), LogInfoType.INFO);
                        else
                            LogInfo?.Invoke(string.Format("流程[{0}]移除步骤[{1}]失败", Name, key), LogInfoType.WARN);
                        // Both files are rewritten even when removing the step from the context
                        // failed.
                        SaveInputs(); SaveOutputs();
                        CompileMappings();
                        return true;
                    }
                    return false;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Renames the step object itself. A VisionPro tool is also closed and reloaded from the
        /// settings file under its new name.
        /// </summary>
        void Rename(IProcess obj, string newName)
        {
            if (obj == null) return;
            obj.strProcessName = newName;
            LogInfo?.Invoke(string.Format("流程[{0}]重命名步骤[{1}]", Name, newName), LogInfoType.INFO);
            if (obj is VisionProTool vis)
            {
                vis.Close();
                // The reload reads "<flow folder>\<new name>.json", so the result depends on a
                // file existing under the new name.
                var regPath0 = GlobalVar.allProcessPath + Name + @"\" + newName + ".json";
                if (vis.Load(regPath0)) LogInfo?.Invoke(string.Format("流程[{0}]客户端[{1}]重启成功", Name, newName), LogInfoType.INFO);
                else LogInfo?.Invoke(string.Format("流程[{0}]客户端[{1}]重启失败", Name, newName), LogInfoType.ERROR);
            }
        }
        /// <summary>
        /// Moves the step to the new key, then rebuilds both mapping dictionaries so every path
        /// that named the old step names the new one. Finally it saves and recompiles.
        /// </summary>
        public void Rename(string oldName, string newName)
        {
            if (ProcessContext == null) return;
            var dicProcessS = GetSteps();
            if (!dicProcessS.ContainsKey(oldName)) return;
            var process = dicProcessS[oldName];
            // The entry is removed before the new key is added. Callers should pass a newName that
            // is not already in use.
            dicProcessS.TryRemove(oldName, out _);
            dicProcessS.TryAdd(newName, process);
            Rename(process, newName);
            ConcurrentDictionary<string, List<Tuple<string, string>>> newInputsMapping = new ConcurrentDictionary<string, List<Tuple<string, string>>>();
            foreach (var oldMapping in dicInputsMapping)
            {
                // Renaming "Cam" to "Cam2": in Cam's own list,
                // ("Cam.Inputs.Image","X.Outputs.Image") becomes
                // ("Cam2.Inputs.Image","X.Outputs.Image"), and the list is stored under "Cam2".
                if (oldMapping.Key == oldName)
                {
                    List<Tuple<string, string>> newList = new List<Tuple<string, string>>();
                    foreach (var mapping in oldMapping.Value)
                    {
                        string[] oldKeyParts = mapping.Item1.Split('.');
                        var view = oldKeyParts[0];
                        var io = oldKeyParts[1];
                        var name = oldKeyParts[2];
                        string newKey;
                        if (view == oldName) newKey = newName + "." + io + "." + name;
                        else newKey = mapping.Item1;
                        newList.Add(Tuple.Create(newKey, mapping.Item2));
                    }
                    newInputsMapping.TryAdd(newName, newList);
                }
                else
                {
                    List<Tuple<string, string>> newList = new List<Tuple<string, string>>();
                    foreach (var mapping in oldMapping.Value)
                    {
                        string[] oldKeyParts = mapping.Item1.Split('.');
                        if (oldKeyParts.Length < 3)
                        {
                            newList.Add(mapping);
                            continue;
                        }
                        // In other steps only the source side is rewritten.
                        // ("Blob.Inputs.Image","Cam.Outputs.Image") becomes
                        // ("Blob.Inputs.Image","Cam2.Outputs.Image"). Unwired inputs, whose source
                        // is empty and splits into fewer than three parts, are copied unchanged.
                        string[] newValueParts = mapping.Item2.Split(".");
                        if (newValueParts.Length < 3)
                        {
                            newList.Add(mapping);
                            continue;
                        }
                        var newView = newValueParts[0];
                        var newIo = newValueParts[1];
                        var newParamName = newValueParts[2];

                        if (newView == oldName)
                        {
                            string newValue = $"{newName}.{newIo}.{newParamName}";
                            newList.Add(new Tuple<string, string>(mapping.Item1, newValue));
                        }
                        else newList.Add(mapping);
                    }
                    newInputsMapping.TryAdd(oldMapping.Key, newList);
                }
            }
            // Assigned to both fields because ProcessContext holds its own reference. Updating
            // only this instance would leave the context reading the old mappings.
            dicInputsMapping = ProcessContext.dicInputsMapping = newInputsMapping;
            ConcurrentDictionary<string, List<string>> newOutputsMapping = new ConcurrentDictionary<string, List<string>>();
            foreach (var oldMapping in dicOutputsMapping)
            {
                if (oldMapping.Key == oldName)
                {
                    List<string> newList = new List<string>();
                    foreach (var mapping in oldMapping.Value)
                    {
                        string[] oldKeyParts = mapping.Split('.');
                        if (oldKeyParts.Length < 3)
                        {
                            newList.Add(mapping);
                            continue;
                        }
                        var view = oldKeyParts[0];
                        var io = oldKeyParts[1];
                        var name = oldKeyParts[2];

                        if (view == oldName)
                        {
                            string newValue = $"{newName}.{io}.{name}";
                            newList.Add(newValue);
                        }
                        else newList.Add(mapping);
                    }
                    // Output paths start with the owning step's name, so only the renamed step's
                    // list changes. "Cam.Outputs.Result" becomes "Cam2.Outputs.Result", and other
                    // steps keep their list objects.
                    newOutputsMapping.TryAdd(newName, newList);
                }
                else newOutputsMapping.TryAdd(oldMapping.Key, oldMapping.Value);
            }
            // Same double assignment as for the inputs, keeping the context and this instance on
            // one dictionary.
            dicOutputsMapping = ProcessContext.dicOutputsMapping = newOutputsMapping;
            SaveInputs(); SaveOutputs();
            CompileMappings();
        }
        public double total
        {
            get
            {
                return total_OK + total_NG;
            }
        }
        /// <summary>
        /// Percentage of passing runs. With 3 OK and 1 NG this gives 3 / 4 * 100 = 75. Before any
        /// run it reports 100.
        /// </summary>
        public double Rate_OK
        {
            get
            {
                if (total == 0) return 100;
                else return total_OK / total * 100;
            }
        }
        public void ClearTotal()
        {
            total_OK = 0;
            total_NG = 0;
        }
        //运行
        public bool Run()
        {
            // Sets bRuning and clears bCompleted at the start. Both are reversed only after
            // results are published, so anyone polling bCompleted sees the final Result and Msg.
            bRuning = true;
            bCompleted = false;
            var time = DateTime.Now;
            try
            {
                // Result starts as true, and the nodes or this method can set it to false during
                // the run.
                Result = true;
                if (!nodesControl.Run(out var s))
                {
                    if (!string.IsNullOrEmpty(s))
                    {
                        // The failure text is appended, in brackets, to whatever Msg already
                        // holds, because Msg is not cleared before the run. A failure with an
                        // empty message leaves Result unchanged.
                        Msg = Msg + "【" + s + "】";
                        if (Result) Result = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers exceptions such as a null nodesControl when Run is called before Load.
                // The text means an unexpected error occurred during the run.
                Result = false;
                Msg = string.Format("运行发送了意外{0}", ex.Message.Trim());
            }
            if (Result)
            {
                this.total_OK++;
                Msg = "运行成功";
            }
            else this.total_NG++;
            // Publishes the outcome under "<flow name>.Result" and "<flow name>.Msg". For flow
            // "Main" the keys are "Main.Result" and "Main.Msg", and a later run overwrites them.
            if (IProcess.dicGlobalVars.ContainsKey(Name + ".Result")) IProcess.dicGlobalVars[Name + ".Result"] = Result;
            else IProcess.dicGlobalVars.TryAdd(Name + ".Result", Result);
            if (IProcess.dicGlobalVars.ContainsKey(Name + ".Msg")) IProcess.dicGlobalVars[Name + ".Msg"] = Msg;
            else IProcess.dicGlobalVars.TryAdd(Name + ".Msg", Msg);
            // Wall-clock milliseconds from DateTime.Now, measured before the forced collection
            // below, so the GC time is not counted.
            RunTime = (DateTime.Now - time).TotalMilliseconds;
            bRuning = false;
            bCompleted = true;
            // Forces a full garbage collection after every run, which adds to each call's cost
            // beyond RunTime.
            GC.Collect();
            return Result;
        }

        /// <summary>
        /// Lets outside code emit messages through the same LogInfo subscriber. Nothing happens
        /// when none is attached.
        /// </summary>
        public void LogoInfo(string info, LogInfoType logInfoType)
        {
            LogInfo?.Invoke(info, logInfoType);
        }
    }
}
