/*
 * Runs each communicator over real loopback sockets, files and serial names, and drives the
 * WinForms editors by reaching their private controls through reflection. Make fills a
 * communicator's 地址 and 端口 entries, and ConnectedPair gives a listening server with a client
 * already connected to it. Next subscribes to MessageReceived and must be called before the
 * message is sent, and Await bounds each wait to five seconds. Further tests cover connect
 * failures, the CRC rule send, the create form, the file monitor, Modbus TCP framing, a
 * communicator step inside a flow and the saving of the step editor.
 */
using MyCameras;
using MyCommunicators;
using MyProcesses.Communicators;
using MyVision.Forms.Pages;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;

namespace MyVision.Tests
{
    public class CommunicatorTests
    {
        /// <summary>
        /// Binding to port 0 lets the system pick a free port, which is read back and released for
        /// the test to use.
        /// </summary>
        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// The same two keys carry other values for other kinds: the in and out file paths for
        /// LocalMonitor, and a device name and baud text for the serial ports.
        /// </summary>
        static T Make<T>(T c, object address, object port) where T : BaseCommunicator
        {
            c.CommunicatorConnections.Add("地址", address);
            c.CommunicatorConnections.Add("端口", port);
            return c;
        }

        static (TCPServer, TCPClient) ConnectedPair()
        {
            // The server connects first so that it is listening before the client's Connect; a
            // client with no listener fails with 连接失败, as Connect_FailsWithReason shows.
            int port = FreePort();
            var server = Make(new TCPServer("服务器"), "127.0.0.1", port);
            var client = Make(new TCPClient("客户端"), "127.0.0.1", port);
            Assert.True(server.Connect(), server.Msg);
            Assert.True(client.Connect(), client.Msg);
            return (server, client);
        }

        /// <summary>
        /// TrySetResult keeps only the first message, and later ones raised to the still-subscribed
        /// handler are ignored rather than throwing; the handler is never removed, so every call
        /// adds one more.
        /// </summary>
        static Task<string> Next(BaseCommunicator c)
        {
            var tcs = new TaskCompletionSource<string>();
            c.MessageReceived += m => tcs.TrySetResult(m);
            return tcs.Task;
        }

        /// <summary>
        /// Turns a lost message into a TimeoutException after five seconds instead of hanging the
        /// run.
        /// </summary>
        static string Await(Task<string> t) => t.Wait(5000) ? t.Result : throw new TimeoutException("没有收到消息");

        /// <summary>
        /// Reads a private instance field, such as a designer control, by name; a wrong name gives
        /// a null FieldInfo and a NullReferenceException.
        /// </summary>
        static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        [Fact]
        public void ServerAndClient_ExchangeBothWays()
        {
            var (server, client) = ConnectedPair();
            var atServer = Next(server);
            Assert.True(client.SendMessage("开始检测"), client.Msg);
            Assert.Equal("开始检测", Await(atServer));
            var atClient = Next(client);
            Assert.True(server.SendMessage("OK"), server.Msg);
            Assert.Equal("OK", Await(atClient));
            client.Disconnect();
            server.Disconnect();
        }

        [Fact]
        public void RuleSend_AppendsCrcHighByteFirst()
        {
            var (server, client) = ConnectedPair();
            var form = new CommunicatorForm(client, "客户端");
            // The form is shown so that its controls are created before they are driven.
            form.Show();
            // Six data bytes are entered; the server is expected to receive them followed by the
            // two check bytes 84 0A.
            Field<TextBox>(form, "txtSendMsg").Text = "01 03 00 00 00 01";
            var atServer = Next(server);
            Field<Button>(form, "btnRuleSend").PerformClick();
            // 0x84 is not UTF-8, so the frame arrives one char per byte.
            Assert.Equal(new byte[] { 0x01, 0x03, 0, 0, 0, 0x01, 0x84, 0x0A }, Encoding.GetEncoding(28591).GetBytes(Await(atServer)));

            // One digit a byte goes out as the same frame.
            Field<TextBox>(form, "txtSendMsg").Text = "1 3 0 0 0 1";
            atServer = Next(server);
            Field<Button>(form, "btnRuleSend").PerformClick();
            Assert.Equal(new byte[] { 0x01, 0x03, 0, 0, 0, 0x01, 0x84, 0x0A }, Encoding.GetEncoding(28591).GetBytes(Await(atServer)));

            // Text that is not hex bytes is refused with a message.
            Field<TextBox>(form, "txtSendMsg").Text = "开始 检测";
            // PerformClick does not return until the modal form that the refusal opens is closed.
            // A WinForms timer still ticks in that modal loop, so it polls every 50 ms, records
            // the form's title and closes it.
            string shown = null;
            using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    var box = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                    if (box == null) return;
                    timer.Stop();
                    shown = box.Text;
                    box.Close();
                };
                timer.Start();
                Field<Button>(form, "btnRuleSend").PerformClick();
            }
            // The refusal's window title is expected to be 异常.
            Assert.Equal("异常", shown);
            form.Close();
            client.Disconnect();
            server.Disconnect();
        }

        [Fact]
        public void CreateForm_TestsThenCreatesTcpServer()
        {
            int port = FreePort();
            var form = new CreateCommunicatorForm();
            form.Show();
            Field<RadioButton>(form, "rButtonTCPServer").Checked = true;
            Field<TextBox>(form, "uiIPTextBox").Text = "127.0.0.1";
            Field<TextBox>(form, "uiTextBoxPort").Text = port.ToString();
            // After the test click, the kind choices are expected to be enabled again, as the UART
            // assertion checks.
            Field<Button>(form, "uiButtonTest").PerformClick();
            Assert.True(Field<RadioButton>(form, "rButtonUART").Enabled);
            Field<Button>(form, "uiButtonCreate").PerformClick();
            // bCreate is expected to be true, and form.communicator is the server that was made;
            // its Msg explains a failure.
            Assert.True(form.bCreate, form.communicator.Msg);
            var client = Make(new TCPClient("客户端"), "127.0.0.1", port);
            // A client connecting proves that the created server is really listening.
            Assert.True(client.Connect(), client.Msg);
            client.Disconnect();
            form.communicator.Disconnect();
            // Disconnecting a second time must not throw.
            form.communicator.Disconnect();
        }

        [Fact]
        public void CreateForm_EnteringThePortBox_ListsThePortsAfresh()
        {
            var form = new CreateCommunicatorForm();
            var ports = Field<ComboBox>(form, "uiComboBoxPort");
            // A stale entry is added so that the check below shows the list is rebuilt, not
            // appended to.
            ports.Items.Add("COM99");
            // OnEnter is protected, so it is invoked through reflection to raise Enter on the box.
            typeof(Control).GetMethod("OnEnter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ports, new object[] { EventArgs.Empty });
            // After Enter the items must equal exactly the current port names, in the same order.
            Assert.Equal(new RJCP.IO.Ports.SerialPortStream().GetPortNames(), ports.Items.Cast<string>());
            form.Dispose();
        }

        [Fact]
        public void Connect_FailsWithReason()
        {
            int port = FreePort();
            // No one listens on a freshly freed port, so the client's connect is refused.
            var client = Make(new TCPClient("客户端"), "127.0.0.1", port);
            Assert.False(client.Connect());
            Assert.StartsWith("连接失败", client.Msg);

            // A port that is not a number fails with this exact message.
            var badPort = Make(new TCPServer("服务器"), "127.0.0.1", "80a");
            Assert.False(badPort.Connect());
            Assert.Equal("端口号无效", badPort.Msg);

            var first = Make(new TCPServer("服务器1"), "127.0.0.1", port);
            var second = Make(new TCPServer("服务器2"), "127.0.0.1", port);
            Assert.True(first.Connect(), first.Msg);
            // A second server on a port already in use fails to listen.
            Assert.False(second.Connect());
            Assert.StartsWith("监听失败", second.Msg);
            first.Disconnect();

            // This folder is never created, so the monitor's paths point into nothing.
            var missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var monitor = Make(new LocalMonitor("监控"), Path.Combine(missing, "in.txt"), Path.Combine(missing, "out.txt"));
            Assert.False(monitor.Connect());
            Assert.StartsWith("文件夹不存在", monitor.Msg);

            foreach (BaseCommunicator serial in new BaseCommunicator[] { new UARTPort("串口"), new ModbusRTUMaster("RTU") })
            {
                // A device name that does not exist, so both serial kinds fail to open.
                Make(serial, "/dev/没有这个串口", "9600");
                Assert.False(serial.Connect());
                Assert.StartsWith("打开串口失败", serial.Msg);
            }
        }

        [Fact]
        public void LocalMonitor_RaisesWrittenContentAndWritesSends()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var monitor = Make(new LocalMonitor("监控"), Path.Combine(dir, "in.txt"), Path.Combine(dir, "out.txt"));
            Assert.True(monitor.Connect(), monitor.Msg);
            // Subscribed before the file is written, so the change event cannot be missed.
            var next = Next(monitor);
            File.WriteAllText(Path.Combine(dir, "in.txt"), "T1");
            Assert.Equal("T1", Await(next));
            Assert.True(monitor.SendMessage("OK"), monitor.Msg);
            // The second connection entry, out.txt, receives what is sent.
            Assert.Equal("OK", File.ReadAllText(Path.Combine(dir, "out.txt")));
            monitor.Disconnect();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ModbusTcp_WrapsRequestInMbapAndRaisesReplyWithoutIt()
        {
            // A plain listener stands in for the Modbus device; port 0 gives it any free port.
            var peer = new TcpListener(IPAddress.Loopback, 0);
            peer.Start();
            var master = Make(new ModbusTCPMaster("ModbusTCP主站"), "127.0.0.1", ((IPEndPoint)peer.LocalEndpoint).Port);
            Assert.True(master.Connect(), master.Msg);
            // The master's connect is already queued, so AcceptTcpClient returns it.
            using (var link = peer.AcceptTcpClient())
            {
                var stream = link.GetStream();
                // The CRC that 校验发送 adds is dropped: Modbus TCP has none.
                Assert.True(master.SendMessage(BaseCommunicator.strToHexByte("01 03 00 00 00 01 84 0A")), master.Msg);
                var request = new byte[12];
                // Read may return fewer bytes than asked for, so it loops until all 12 are in.
                for (int read = 0; read < 12;) read += stream.Read(request, read, 12 - read);
                // The 7-byte MBAP header is transaction 00 01, protocol 00 00, length 00 06 and
                // unit 01. The length counts the unit byte plus the five PDU bytes 03 00 00 00 01:
                // 1 + 5 = 6.
                Assert.Equal(BaseCommunicator.strToHexByte("00 01 00 00 00 06 01 03 00 00 00 01"), request);
                var reply = Next(master);
                // Length 00 05 counts the unit byte 01 plus 03 02 00 2A; the raised message keeps
                // those five bytes, and 0x2A shows as '*'.
                var answer = BaseCommunicator.strToHexByte("00 01 00 00 00 05 01 03 02 00 2A");
                stream.Write(answer, 0, answer.Length);
                Assert.Equal("\u0001\u0003\u0002\u0000*", Await(reply));
            }
            master.Disconnect();
            peer.Stop();
        }

        [Fact]
        public void CommunicatorStep_InFlow_GetsReplyOrTimesOut()
        {
            GlobalVar.strApplicationPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            var (server, peer) = ConnectedPair();
            var communicators = new ObservableConcurrentDictionary<string, BaseCommunicator>();
            // Only the server is registered, and the step finds it by its name 服务器.
            communicators.TryAdd(server.Name, server);
            // The peer answers T1 only.
            peer.MessageReceived += m => { if (m == "T1") peer.SendMessage("OK,12.5"); };
            var bll = new ProcessRunBll("流程1", new ObservableConcurrentDictionary<string, BaseCamera>(), communicators);
            Assert.True(bll.Load(out var msg), msg);
            bll.nodesControl.AddNodeAction += (name, kind) => bll.AddStep(bll.Name, name, ProcessRunBll.Node2ToolClassName(kind), "");
            var panel = bll.nodesControl;
            var start = panel.AddNode("开始", new Point(10, 10));
            var test = panel.AddNode("通讯测试", new Point(10, 80));
            var end = panel.AddNode("结束", new Point(10, 150));
            panel.Connect(start.Text, "0", test.Text);
            panel.Connect(test.Text, "0", end.Text);
            var step = (CommunicatorConfig)bll.GetSteps()[test.Text];
            step.CommunicatorName = "服务器";
            step.SendText = "T1";
            // Wait until the server has accepted the peer.
            for (int i = 0; i < 50 && !server.SendMessage(""); i++) Thread.Sleep(20);

            Assert.True(bll.Run(), bll.Msg);
            // A step's output is read by the path "<node text>.Outputs.Reply".
            Assert.True(bll.GetOutput(test.Text + ".Outputs.Reply", out var reply));
            Assert.Equal("OK,12.5", reply);

            step.SendText = "T2";
            // The peer never answers T2, so a short timeout makes the run fail quickly with
            // 等待回复超时.
            step.Timeout = 300;
            Assert.False(bll.Run());
            Assert.Contains("等待回复超时", bll.Msg);
            peer.Disconnect();
            server.Disconnect();
        }

        [Fact]
        public void StepEditor_SavesChosenCommunicatorAndText()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var communicators = new System.Collections.Concurrent.ConcurrentDictionary<string, BaseCommunicator>();
            communicators.TryAdd("服务器", new TCPServer("服务器"));
            var config = new CommunicatorConfig(communicators) { strProcessName = "通讯测试1" };
            // The file name matches strProcessName.
            var path = Path.Combine(dir, "通讯测试1.json");
            // The folder is not created here; the Delete at the end passes only if saving created
            // it.
            var form = new CommunicatorForm(communicators, config, path);
            form.Show();
            Field<ComboBox>(form, "cmbIP").SelectedItem = "服务器";
            Field<TextBox>(form, "txtSendMsg").Text = "T1";
            // In this editor the port box holds the step's timeout, which is read back as 800.
            Field<TextBox>(form, "txtPort").Text = "800";
            // Closing the form is what writes the file; it is loaded only after this.
            form.Close();

            var saved = new CommunicatorConfig(communicators);
            Assert.True(saved.Load(path), saved.Msg);
            Assert.Equal(("服务器", "T1", 800), (saved.CommunicatorName, saved.SendText, saved.Timeout));
            Directory.Delete(dir, true);
        }
    }
}
