/*
 * Runs whole products end to end. The constructor writes communicator and run settings under a
 * temporary root and points the camera folder variable there. Each test then writes its trigger
 * table and opens VisionForm through Start, builds flows with Flow, and sends triggers over a real
 * TCP client, reading replies while Pump keeps the message loop turning. Order matters: settings
 * files must exist before Start, Flow must follow Start, and Ask or Reply come only after both.
 * Dispose closes the client and form, restores the environment variable and deletes the root.
 */
using MyFlowNode;
using MyProcesses.Cameras;
using MyProcesses.Processes;
using MyVision.Forms;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace MyVision.Tests
{
    /// <summary>
    /// A product as the program keeps it: a TCPServer 服务器 on 127.0.0.1, the stand-in camera
    /// 相机1, and trigger rows replying WB_OK / WB_NG as hex. VisionForm loads it; the test thread
    /// pumps messages while the triggered runs go on, as their image and log calls need it.
    /// </summary>
    public class TriggerTests : IDisposable
    {
        /// <summary>
        /// These are the same bytes as the 触发字符 text that Row writes, so the server's hex row
        /// matches them.
        /// </summary>
        private static readonly byte[] Trigger = { 0x79, 0x00, 0x03, 0xFF };
        /// <summary>
        /// Kept so that Dispose can restore this process-wide variable for later tests.
        /// </summary>
        private readonly string oldCameraDir = Environment.GetEnvironmentVariable("VISION_CAMERA_DIR");
        private readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly int port;
        private VisionForm form;
        private TcpClient client;

        public TriggerTests()
        {
            SaveImage(Path.Combine(root, "相机", "相机1", "a.png"), Color.Red);
            Environment.SetEnvironmentVariable("VISION_CAMERA_DIR", Path.Combine(root, "相机"));
            GlobalVar.strApplicationPath = Path.Combine(root, "app") + Path.DirectorySeparatorChar;
            // Binding port 0 lets the system pick a free port, and the listener is stopped again
            // so that the form's server can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Write("通讯设置", new[] { new Dictionary<string, string> { { "类型", "TCPServer" }, { "名称", "服务器" }, { "地址", "127.0.0.1" }, { "端口", port.ToString() } } });
            // The CSV folder sits under root, so Dispose removes it along with everything else.
            Write("运行设置", new Dictionary<string, string> { { "CSV保存路径", Path.Combine(root, "CSV") } });
        }

        public void Dispose()
        {
            client?.Close();
            form?.Close();
            form?.Dispose();
            Environment.SetEnvironmentVariable("VISION_CAMERA_DIR", oldCameraDir);
            Directory.Delete(root, true);
        }

        private static void SaveImage(string path, Color color)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var bitmap = new Bitmap(16, 8, PixelFormat.Format24bppRgb))
            {
                using (var g = Graphics.FromImage(bitmap)) g.Clear(color);
                bitmap.Save(path, ImageFormat.Png);
            }
        }

        private static void Write(string file, object value)
        {
            Directory.CreateDirectory(GlobalVar.allProcessPath);
            File.WriteAllText(GlobalVar.allProcessPath + file + ".json", JsonConvert.SerializeObject(value), Encoding.UTF8);
        }

        /// <summary>
        /// The defaults give no retest ("0"), no connected flow ("无") and no connected result
        /// ("未关联"), and both success and failure replies go back through 服务器.
        /// </summary>
        private static Dictionary<string, string> Row(string trigger, string retest = "0", string connectProcess = "无", string connectResult = "未关联") => new Dictionary<string, string>
        {
            { "流程名", "流程1" }, { "触发通讯", trigger }, { "触发字符", "79 00 03 FF" },
            { "成功通讯", "服务器" }, { "成功字符", "57 42 5F 4F 4B" }, { "失败通讯", "服务器" }, { "失败字符", "57 42 5F 4E 47" },
            { "重测次数", retest }, { "关联流程", connectProcess }, { "关联结果", connectResult },
        };

        /// <summary>
        /// Writes the trigger table, opens the main window and connects a client to 服务器.
        /// </summary>
        private void Start(params Dictionary<string, string>[] rows)
        {
            Write("流程设置", rows);
            form = new VisionForm();
            form.Show();
            // One DoEvents pass lets the newly shown window handle its queued messages before the
            // client connects to the port the constructor wrote.
            Application.DoEvents();
            client = new TcpClient();
            client.Connect(IPAddress.Loopback, port);
        }

        /// <summary>
        /// 开始 → [相机取图1 of 相机1 →] 脚本1 → 结束, built through the flow's page as a user does.
        /// </summary>
        private static ProcessRunBll Flow(string name, string script, bool grab = false)
        {
            // TryAdd is asserted, so a flow of the same name that the form already loaded fails
            // the test instead of being reused.
            Assert.True(GlobalVar.dicProcesses.TryAdd(name, new ProcessRunBll(name, GlobalVar.dicCameras, GlobalVar.dicCommunicators)));
            var bll = GlobalVar.dicProcesses[name];
            var nodes = new List<FlowNode> { bll.nodesControl.AddNode("开始", new Point(10, 10)) };
            if (grab) nodes.Add(bll.nodesControl.AddNode("相机取图", new Point(10, 80)));
            nodes.Add(bll.nodesControl.AddNode("脚本", new Point(10, 150)));
            nodes.Add(bll.nodesControl.AddNode("结束", new Point(10, 220)));
            // Links each node to the next through output "0", so the nodes run in list order.
            for (int i = 1; i < nodes.Count; i++) bll.nodesControl.Connect(nodes[i - 1].Text, "0", nodes[i].Text);
            // Step keys such as 相机取图1 and 脚本1 are the node texts that AddNode assigned.
            if (grab) ((CameraConfig)bll.GetSteps()["相机取图1"]).strCameraName = "相机1";
            SetScript(bll, script);
            return bll;
        }

        private static void SetScript(ProcessRunBll bll, string script) => ((ScriptTool)bll.GetSteps()["脚本1"]).Script = script;

        private static void Pump(Func<bool> done, string what)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                // Fails with the given message once 20 seconds pass without done turning true;
                // DoEvents between checks lets the triggered run's UI-thread work proceed.
                Assert.True(watch.ElapsedMilliseconds < 20000, what);
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Sends 79 00 03 FF to 服务器 and gives its reply as text.
        /// </summary>
        private string Ask()
        {
            client.GetStream().Write(Trigger, 0, Trigger.Length);
            return Reply();
        }

        private string Reply()
        {
            var buffer = new byte[64];
            // A single read of at most 64 bytes, decoded as ASCII from only the count actually
            // read.
            var read = client.GetStream().ReadAsync(buffer, 0, buffer.Length);
            Pump(() => read.IsCompleted, "没有回复");
            return Encoding.ASCII.GetString(buffer, 0, read.Result);
        }

        [Fact]
        public void HexAndTextTriggers_RunTheFlow_AndReplyOk()
        {
            var text = Row("服务器");
            text["触发字符"] = "开始检测";
            text["成功字符"] = "OK";
            Start(Row("服务器", "2"), text);
            var bll = Flow("流程1", "Outputs[\"编号\"] = \"A01\";");

            Assert.Equal("WB_OK", Ask());
            Assert.Equal(1, bll.total);
            // The text row is matched by its plain text, sent here with CRLF, and it replies with
            // its plain-text 成功字符 "OK".
            var message = Encoding.UTF8.GetBytes("开始检测\r\n");
            client.GetStream().Write(message, 0, message.Length);
            Assert.Equal("OK", Reply());
            Assert.Equal(2, bll.total);
        }

        [Fact]
        public void FailingFlowAfterItsRetests_FailingConnectedFlow_OrFalseConnectedResult_ReplyNg()
        {
            Start(Row("服务器", "2", "流程2", "脚本1.Outputs.合格"));
            var bll = Flow("流程1", "throw new Exception(\"不合格\");");
            var connected = Flow("流程2", "throw new Exception(\"不合格\");");

            // 流程1 throws every time, so one run plus two retests gives a total of 3, and the
            // connected 流程2 is never started.
            Assert.Equal("WB_NG", Ask());
            Assert.Equal(3, bll.total);
            Assert.Equal(0, connected.total);

            SetScript(bll, "Outputs[\"合格\"] = false;");
            // Now 流程1 runs without throwing, so its total rises by just one; 流程2 runs once and,
            // since it still throws, makes the reply NG.
            Assert.Equal("WB_NG", Ask());
            Assert.Equal(4, bll.total);
            Assert.Equal(1, connected.total);

            SetScript(connected, "");
            // 流程2 now passes but 合格 is false, so the connected result alone still gives NG; once
            // 合格 is true the reply is OK.
            Assert.Equal("WB_NG", Ask());
            SetScript(bll, "Outputs[\"合格\"] = true;");
            Assert.Equal("WB_OK", Ask());
        }

        [Fact]
        public void AfterEachRun_TheCsvGainsARow_AndTheRecordImageIsSavedNamedFromItsHead()
        {
            string imageDir = Path.Combine(root, "图片");
            Write("流程表格", new[] { new { ProcessName = "流程1", Others = new[] { "脚本1.Outputs.编号" } } });
            Write("流程布局", new[] { new { Title = "工位1", ProcessName = "流程1", InputImage = "相机取图1", RecordImage = "", SaveImageDir = imageDir, SaveImageHead = "{脚本1.Outputs.编号}_" } });
            Start(Row("服务器"));
            Flow("流程1", "Outputs[\"编号\"] = \"A01\";", true);

            Assert.Equal("WB_OK", Ask());
            Assert.Equal("WB_OK", Ask());

            // Assert.Single requires exactly one CSV file for 流程1 across both runs. Its header
            // plus one row per run gives three lines, and each row ends with the 编号 output A01 as
            // 数据0.
            var lines = File.ReadAllLines(Assert.Single(Directory.GetFiles(Path.Combine(root, "CSV"), "流程1_*.csv")), Encoding.UTF8);
            Assert.Equal(3, lines.Length);
            Assert.Equal("名称,时间,耗时,结果,原因,数据0", lines[0]);
            Assert.All(lines.Skip(1), line => Assert.Matches("^流程1,.*,A01$", line));
            var images = Directory.GetFiles(imageDir).Select(Path.GetFileName).ToList();
            Assert.Equal(2, images.Count);
            // The head template {脚本1.Outputs.编号}_ resolves to A01_, followed by 17 digits and
            // .jpg.
            Assert.All(images, name => Assert.Matches(@"^A01_\d{17}\.jpg$", name));
        }

        [Fact]
        public void CameraTrigger_RunsItsRowsFlow()
        {
            Start(Row("相机1"));
            var bll = Flow("流程1", "", true);

            // Writing a new image into 相机1's folder is the trigger here; nothing is sent, so the
            // test only reads the reply.
            SaveImage(Path.Combine(root, "相机", "相机1", "b.png"), Color.Blue);

            Assert.Equal("WB_OK", Reply());
            Assert.Equal(1, bll.total);
        }
    }
}
