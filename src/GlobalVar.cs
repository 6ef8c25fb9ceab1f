using MyCameras;
using MyCommunicators;
using MyVision.Forms.Pages.SettingPage;
using System.Collections.Concurrent;

namespace MyVision
{
    public static class GlobalVar
    {
        /// <summary>
        /// The program's folder, ending with a separator.
        /// </summary>
        public static string strApplicationPath = AppDomain.CurrentDomain.BaseDirectory;
        public static string strProductName = "默认产品";
        /// <summary>
        /// The current product's folder, which holds one folder per flow, ending with a separator.
        /// </summary>
        public static string allProcessPath => strApplicationPath + @"所有产品\" + strProductName + @"\";

        public static ObservableConcurrentDictionary<string, ProcessRunBll> dicProcesses = new ObservableConcurrentDictionary<string, ProcessRunBll>();
        public static ObservableConcurrentDictionary<string, BaseCamera> dicCameras = new ObservableConcurrentDictionary<string, BaseCamera>();
        public static ObservableConcurrentDictionary<string, BaseCommunicator> dicCommunicators = new ObservableConcurrentDictionary<string, BaseCommunicator>();
        /// <summary>
        /// Keys 0..n-1 in the order of the layout page.
        /// </summary>
        public static ConcurrentDictionary<int, Layout> dicLayout = new ConcurrentDictionary<int, Layout>();
        /// <summary>
        /// The trigger table: row → its ten named cells (流程名, 触发通讯, …, 关联结果).
        /// </summary>
        public static ConcurrentDictionary<int, ConcurrentDictionary<string, string>> dicProcessSetting = new ConcurrentDictionary<int, ConcurrentDictionary<string, string>>();
        /// <summary>
        /// Flow name → the output maps that become its CSV columns.
        /// </summary>
        public static ConcurrentDictionary<string, CsvSetting> dicCsvSetting = new ConcurrentDictionary<string, CsvSetting>();
        /// <summary>
        /// The run settings' folder for the CSV files.
        /// </summary>
        public static string strCsvPath = string.Empty;
    }
}
