using HalconDotNet;
using MyCommunicators;
using MyProcesses;
using System.Collections.Concurrent;
using System.Text;
using System.Text.RegularExpressions;

namespace MyVision.Forms
{
    /// <summary>
    /// Triggered runs: a row of the trigger table runs its flow when its 触发通讯 communicator
    /// receives its 触发字符, or when its 触发通讯 camera fires, then replies, writes the CSV row and
    /// saves the result images.
    /// </summary>
    public partial class VisionForm
    {
        private static readonly Regex HexText = new Regex("^[0-9A-Fa-f]{2}( [0-9A-Fa-f]{2})*$");

        private void Communicator_MessageReceived(string communicatorName, string message)
        {
            foreach (var row in TriggerRows(communicatorName).Where(r => Matches(message, r["触发字符"])))
                Task.Run(() => RunRow(row));
        }

        private void Camera_ImageTriggered(string cameraName, HObject image)
        {
            foreach (var row in TriggerRows(cameraName))
                Task.Run(() => RunRow(row));
        }

        private static IEnumerable<ConcurrentDictionary<string, string>> TriggerRows(string triggerName) =>
            GlobalVar.dicProcessSetting.OrderBy(r => r.Key).Select(r => r.Value)
                .Where(r => r.TryGetValue("触发通讯", out var trigger) && trigger == triggerName).ToList();

        /// <summary>
        /// The message equals the trigger as text, or as the bytes of a hex trigger such as
        /// "79 00 03 FF" (the communicator hands bytes that are not UTF-8 on one char a byte).
        /// </summary>
        private static bool Matches(string message, string trigger)
        {
            if (string.IsNullOrEmpty(trigger) || message == null) return false;
            if (message.TrimEnd('\r', '\n') == trigger) return true;
            if (!HexText.IsMatch(trigger)) return false;
            var bytes = message.All(c => c <= 0xFF) ? message.Select(c => (byte)c).ToArray() : Encoding.UTF8.GetBytes(message);
            return bytes.SequenceEqual(BaseCommunicator.strToHexByte(trigger));
        }

        /// <summary>
        /// Up to 1 + 重测次数 tries until the flow passes; then 关联流程 must pass and 关联结果 must read
        /// true. 成功字符 goes out on 成功通讯, else 失败字符 on 失败通讯.
        /// </summary>
        private void RunRow(ConcurrentDictionary<string, string> row)
        {
            try
            {
                string name = row["流程名"];
                if (!GlobalVar.dicProcesses.TryGetValue(name, out var bll) || bll?.nodesControl == null)
                {
                    LogInfo($"触发的流程[{name}]不存在", LogInfoType.ERROR);
                    return;
                }
                int.TryParse(row["重测次数"], out int retest);
                bool result = false;
                lock (bll)
                {
                    for (int i = 0; i <= Math.Max(retest, 0) && !result; i++)
                    {
                        result = bll.Run();
                        LogInfo($"流程[{name}]第{i + 1}次运行,结果:{bll.Msg}", result ? LogInfoType.PASS : LogInfoType.ERROR);
                    }
                    AfterRun(bll);
                }

                string connectProcess = row["关联流程"];
                if (result && !string.IsNullOrEmpty(connectProcess) && connectProcess != "无")
                {
                    if (GlobalVar.dicProcesses.TryGetValue(connectProcess, out var connected) && connected?.nodesControl != null)
                    {
                        lock (connected)
                        {
                            result = connected.Run();
                            AfterRun(connected);
                        }
                        LogInfo($"关联流程[{connectProcess}]运行完成,结果:{connected.Msg}", result ? LogInfoType.PASS : LogInfoType.ERROR);
                    }
                    else
                    {
                        result = false;
                        LogInfo($"关联流程[{connectProcess}]不存在", LogInfoType.ERROR);
                    }
                }

                string connectResult = row["关联结果"];
                if (result && !string.IsNullOrEmpty(connectResult) && connectResult != "未关联")
                {
                    result = ReadResult(bll, connectResult);
                    LogInfo($"流程[{name}]关联结果[{connectResult}]为{result}", result ? LogInfoType.PASS : LogInfoType.ERROR);
                }

                if (result) Send(row["成功通讯"], row["成功字符"]);
                else Send(row["失败通讯"], row["失败字符"]);
            }
            catch (Exception ex)
            {
                LogInfo($"触发运行发生意外,{ex.Message}", LogInfoType.ERROR);
            }
        }

        /// <summary>
        /// A global variable (e.g. "流程1.Result") or one of the flow's step values; true only
        /// when it converts to true.
        /// </summary>
        private static bool ReadResult(ProcessRunBll bll, string map)
        {
            if (IProcess.dicGlobalVars.TryGetValue(map, out var value))
            {
                try
                {
                    return Convert.ToBoolean(value);
                }
                catch
                {
                    return false;
                }
            }
            return bll.GetBooleanOutput(map, out bool ret) && ret;
        }

        /// <summary>
        /// "无" or an empty text sends nothing; hex byte pairs such as "57 42 5F 4F 4B" go out as
        /// those bytes.
        /// </summary>
        private void Send(string communicatorName, string text)
        {
            if (string.IsNullOrEmpty(communicatorName) || communicatorName == "无" || string.IsNullOrEmpty(text)) return;
            if (!GlobalVar.dicCommunicators.TryGetValue(communicatorName, out var communicator) || communicator == null)
            {
                LogInfo($"通讯[{communicatorName}]不存在", LogInfoType.ERROR);
                return;
            }
            bool sent = HexText.IsMatch(text) ? communicator.SendMessage(BaseCommunicator.strToHexByte(text)) : communicator.SendMessage(text);
            if (sent) LogInfo($"通讯[{communicatorName}]发送:{text}", LogInfoType.INFO);
            else LogInfo($"通讯[{communicatorName}]发送失败,原因是{communicator.Msg}", LogInfoType.ERROR);
        }

        /// <summary>
        /// Appends the flow's CSV row, saves the record image of each of its layouts that has a
        /// SaveImageDir, and refreshes 主界面.
        /// </summary>
        private void AfterRun(ProcessRunBll bll)
        {
            if (GlobalVar.dicCsvSetting.TryGetValue(bll.Name, out var csv))
            {
                try
                {
                    if (bll.GetCsv(csv, out var titles, out var data))
                    {
                        Directory.CreateDirectory(GlobalVar.strCsvPath);
                        string file = Path.Combine(GlobalVar.strCsvPath, $"{bll.Name}_{DateTime.Now:yyyyMMdd}.csv");
                        var text = new StringBuilder();
                        if (!File.Exists(file)) text.AppendLine(string.Join(",", titles.Select(CsvCell)));
                        text.AppendLine(string.Join(",", titles.Select(t => CsvCell(ProcessParams.ConvertToString(data[t])))));
                        File.AppendAllText(file, text.ToString(), Encoding.UTF8);
                    }
                }
                catch (Exception ex)
                {
                    LogInfo($"流程[{bll.Name}]保存表格失败,原因是{ex.Message}", LogInfoType.ERROR);
                }
            }

            foreach (var layout in GlobalVar.dicLayout.Values.Where(l => l.ProcessName == bll.Name && !string.IsNullOrEmpty(l.SaveImageDir)))
            {
                try
                {
                    if (!bll.GetImage(layout, out _, out HObject record) || record == null) continue;
                    string head = Regex.Replace(layout.SaveImageHead ?? string.Empty, @"\{([^}]*)\}", m => OutputText(bll, m.Groups[1].Value));
                    foreach (var c in Path.GetInvalidFileNameChars()) head = head.Replace(c, '_');
                    Directory.CreateDirectory(layout.SaveImageDir);
                    HOperatorSet.WriteImage(record, "jpeg", 0, Path.Combine(layout.SaveImageDir, head + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".jpg"));
                }
                catch (Exception ex)
                {
                    LogInfo($"流程[{bll.Name}]保存图片失败,原因是{ex.Message}", LogInfoType.ERROR);
                }
            }

            if (allProcessesPage != null && !allProcessesPage.IsDisposed && allProcessesPage.IsHandleCreated)
                allProcessesPage.BeginInvoke(new Action(() => allProcessesPage.Invalidate()));
        }

        private static string OutputText(ProcessRunBll bll, string map) =>
            IProcess.dicGlobalVars.TryGetValue(map, out var value) ? ProcessParams.ConvertToString(value)
                : bll.GetStringOutput(map, out string text) ? text : string.Empty;

        private static string CsvCell(string text) =>
            text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + text.Replace("\"", "\"\"") + "\"" : text;
    }
}
