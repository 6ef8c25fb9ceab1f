using MyProcesses.Alogrithms.VisionPro;
using MyProcesses.Processes;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Reflection;
using System.Text;

namespace MyProcesses
{
    /// <summary>
    /// One step of a flow. Its settings are kept in "&lt;strProcessName&gt;.json" in the flow's folder;
    /// the images and the record are run-time state and are not saved.
    /// </summary>
    public abstract class IProcess
    {
        public string strProcessName = string.Empty;
        [JsonIgnore] public object InputImage;
        [JsonIgnore] public object OutputImage;
        [JsonIgnore] public bool Result;
        [JsonIgnore] public string Msg = string.Empty;
        public ProcessParams Params = new ProcessParams();
        [JsonIgnore] public ObjectRecord Record;

        /// <summary>
        /// Node kind → step class, matched by prefix in ProcessRunBll.Node2ToolClassName. 相机取图
        /// and 通讯测试 are matched there before this table.
        /// </summary>
        public static Dictionary<string, Type> dicProcesses = new Dictionary<string, Type>
        {
            { "脚本", typeof(ScriptTool) },
            { "分支", typeof(ScriptTool) },
            { "多分支", typeof(ScriptTool) },
            { "VisionPro_Tool", typeof(VisionProTool) },
        };

        /// <summary>
        /// Values shared by all flows, e.g. "&lt;flow&gt;.Result" after each run.
        /// </summary>
        public static ConcurrentDictionary<string, object> dicGlobalVars = new ConcurrentDictionary<string, object>();

        public static Assembly GetExecutingAssembly() => Assembly.GetExecutingAssembly();

        protected static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public abstract bool Run();

        /// <summary>
        /// Reads the settings saved by Save. A missing file keeps the current settings and
        /// returns false.
        /// </summary>
        public virtual bool Load(string jsonPath)
        {
            try
            {
                if (!File.Exists(jsonPath)) return false;
                JsonConvert.PopulateObject(File.ReadAllText(jsonPath, Encoding.UTF8), this, JsonSettings);
                return true;
            }
            catch (Exception ex)
            {
                Msg = ex.Message;
                return false;
            }
        }

        public virtual bool Save(string folder)
        {
            try
            {
                Directory.CreateDirectory(folder);
                File.WriteAllText(folder + @"\" + strProcessName + ".json", JsonConvert.SerializeObject(this, JsonSettings), Encoding.UTF8);
                return true;
            }
            catch (Exception ex)
            {
                Msg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// A copy whose settings can be edited without touching this step; the images are shared
        /// until the copy takes new ones.
        /// </summary>
        public virtual object Clone()
        {
            var copy = (IProcess)MemberwiseClone();
            copy.Params = JsonConvert.DeserializeObject<ProcessParams>(JsonConvert.SerializeObject(Params, JsonSettings), JsonSettings);
            copy.Record = null;
            return copy;
        }
    }
}
