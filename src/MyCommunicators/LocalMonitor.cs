using System.Text;
using System.Threading;

namespace MyCommunicators
{
    /// <summary>
    /// 本地监控: 地址 = the watched file, 端口 = the written file. Each time the watched file is
    /// written (its time or size changes) its content is raised; a send replaces the content of
    /// the written file. A poll is used because FileSystemWatcher is unreliable under Mono.
    /// </summary>
    public class LocalMonitor : BaseCommunicator
    {
        private System.Threading.Timer timer;
        private string watchedFile;
        private string writtenFile;
        private DateTime lastWrite;
        private long lastLength;

        public LocalMonitor(string name) : base(name)
        {
        }

        public override bool Connect()
        {
            Disconnect();
            try
            {
                watchedFile = Path.GetFullPath(Convert.ToString(CommunicatorConnections["地址"]));
                writtenFile = Path.GetFullPath(Convert.ToString(CommunicatorConnections["端口"]));
            }
            catch (Exception ex)
            {
                Msg = "文件路径无效," + ex.Message;
                return false;
            }
            foreach (var file in new[] { watchedFile, writtenFile })
            {
                if (!Directory.Exists(Path.GetDirectoryName(file)))
                {
                    Msg = "文件夹不存在:" + Path.GetDirectoryName(file);
                    return false;
                }
            }
            // What the file holds now is not new.
            var info = new FileInfo(watchedFile);
            lastWrite = info.Exists ? info.LastWriteTimeUtc : DateTime.MinValue;
            lastLength = info.Exists ? info.Length : -1;
            timer = new System.Threading.Timer(_ => Check(), null, 100, 100);
            return true;
        }

        private void Check()
        {
            // Timer callbacks may overlap; one check at a time.
            if (!Monitor.TryEnter(this)) return;
            try
            {
                var info = new FileInfo(watchedFile);
                if (!info.Exists || (info.LastWriteTimeUtc == lastWrite && info.Length == lastLength)) return;
                byte[] data;
                // ReadWrite sharing: the writer may still hold the file open.
                using (var stream = new FileStream(watchedFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    data = new byte[stream.Length];
                    stream.Read(data, 0, data.Length);
                }
                lastWrite = info.LastWriteTimeUtc;
                lastLength = info.Length;
                if (data.Length > 0) OnMessageReceived(data, data.Length);
            }
            catch (Exception)
            {
                // The file is being replaced or locked: the next tick tries again.
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public override void Disconnect()
        {
            timer?.Dispose();
            timer = null;
        }

        public override bool SendMessage(string message) => SendMessage(Encoding.UTF8.GetBytes(message));

        public override bool SendMessage(byte[] data)
        {
            try
            {
                if (timer == null)
                {
                    Msg = "未连接";
                    return false;
                }
                File.WriteAllBytes(writtenFile, data);
                return true;
            }
            catch (Exception ex)
            {
                Msg = "写入文件失败," + ex.Message;
                return false;
            }
        }
    }
}
