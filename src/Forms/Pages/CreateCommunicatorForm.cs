/*
 * Dialog that builds a communicator for one of six link types (UART serial, TCP server, TCP
 * client, local file monitor, Modbus RTU, Modbus TCP) and hands it back through the public
 * communicator, bCreate, IP and PORT members. The radio buttons decide which input box is shown.
 * Test replaces communicator with a new object of the chosen type, fills its connection entries
 * from the inputs, then connects and disconnects once. Only a passed test enables Create, which
 * connects again and closes with bCreate true. Changing type, editing the port box or clicking the
 * address or port box disables Create again.
 */
using MyCommunicators;
using RJCP.IO.Ports;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MyVision.Forms.Pages
{
    public class CreateCommunicatorForm : Form
    {
        private Label uiLabelIP;
        private Label uiLabelPort;
        private Button uiButtonCancel;
        private TextBox uiTextBoxPort;
        private RadioButton rButtonUART;
        private RadioButton rButtonTCPServer;
        private RadioButton rButtonTCPClient;
        private Button uiButtonCreate;
        private Button uiButtonTest;
        private ComboBox uiComboBoxPort;
        private TextBox uiIPTextBox;
        private TextBox uiTextBoxPath;
        private RadioButton rButtonMonitor;
        private RadioButton rButtonModbusRTU;
        private RadioButton rButtonModbusTCP;

        public BaseCommunicator communicator { get; set; }
        /// <summary>
        /// Stays false unless Create connected; Cancel sets it false explicitly.
        /// </summary>
        public bool bCreate = false;
        /// <summary>
        /// IP ends up holding the address, COM port or monitor file path, depending on the type;
        /// PORT holds the port, baud rate or write file.
        /// </summary>
        public string IP = String.Empty;
        public string PORT = String.Empty;

        private System.ComponentModel.IContainer components = null;

        public CreateCommunicatorForm(BaseCommunicator? communicator = null)
        {
            InitializeComponent();
            this.FormBorderStyle = FormBorderStyle.FixedDialog;

            // When none is passed, a new UART object is created so the later Disconnect calls have
            // an instance.
            if (communicator == null) communicator = new UARTPort("UART串口");
            this.communicator = communicator;

            rButtonUART.CheckedChanged += rButton_CheckedChanged;
            rButtonTCPServer.CheckedChanged += rButton_CheckedChanged;
            rButtonTCPClient.CheckedChanged += rButton_CheckedChanged;
            rButtonMonitor.CheckedChanged += rButton_CheckedChanged;
            rButtonModbusRTU.CheckedChanged += rButton_CheckedChanged;
            rButtonModbusTCP.CheckedChanged += rButton_CheckedChanged;
            // Set after the handlers are attached so the CheckedChanged it raises lays out the
            // serial fields for the initial UART choice.
            rButtonUART.Checked = true;

            uiButtonCreate.Enabled = false;
        }

        private void uiButtonTest_Click(object sender, EventArgs e)
        {
            uiButtonCreate.Enabled = false;
            rButtonUART.Enabled = false;
            rButtonTCPServer.Enabled = false;
            rButtonTCPClient.Enabled = false;
            rButtonMonitor.Enabled = false;

            // The current object is disconnected first because the test always replaces it with a
            // new one.
            if (communicator != null) communicator.Disconnect();

            // Serial types take the address from the COM-port combo box, TCP types from the
            // address box and the monitor from the path box; PORT always comes from uiTextBoxPort.
            if (rButtonUART.Checked)
            {
                communicator = new UARTPort("UART串口");
                IP = this.uiComboBoxPort.Text;
                PORT = this.uiTextBoxPort.Text;
            }
            else if (rButtonTCPServer.Checked)
            {
                communicator = new TCPServer("TCP服务器");
                IP = this.uiIPTextBox.Text;
                PORT = this.uiTextBoxPort.Text;
            }
            else if (rButtonTCPClient.Checked)
            {
                communicator = new TCPClient("TCP客户端");
                IP = this.uiIPTextBox.Text;
                PORT = this.uiTextBoxPort.Text;
            }

            else if (rButtonMonitor.Checked)
            {
                communicator = new LocalMonitor("本地监控");
                IP = this.uiTextBoxPath.Text;
                PORT = this.uiTextBoxPort.Text;
            }
            else if (rButtonModbusRTU.Checked)
            {
                communicator = new ModbusRTUMaster("ModbusRTU主站");
                IP = this.uiComboBoxPort.Text;
                PORT = this.uiTextBoxPort.Text;
            }
            else if (rButtonModbusTCP.Checked)
            {
                communicator = new ModbusTCPMaster("ModbusTCP主站");
                IP = this.uiIPTextBox.Text;
                PORT = this.uiTextBoxPort.Text;
            }
            else
            {
                MessageBox.Show("未选择通讯类型!", "异常");
                return;
            }
            communicator.CommunicatorConnections.Add("地址", IP);
            communicator.CommunicatorConnections.Add("端口", PORT);
            // The connection is closed right after it succeeds; Create later reconnects this same
            // object.
            if (communicator.Connect())
            {
                uiButtonCreate.Enabled = true;
                communicator.Disconnect();
            }
            else MessageBox.Show("初始化通讯口失败,原因是:" + communicator.Msg, "异常");
            // The link type can be changed again once the test is over.
            rButtonUART.Enabled = rButtonTCPServer.Enabled = rButtonTCPClient.Enabled = rButtonMonitor.Enabled = true;
        }

        /// <summary>
        /// Reuses the tested object and leaves it connected on success, so the caller receives an
        /// open link; on failure the dialog stays open and shows communicator.Msg.
        /// </summary>
        private void uiButtonCreate_Click(object sender, EventArgs e)
        {
            //连接通讯
            if (communicator.Connect())
            {
                bCreate = true;
                this.Close();
            }
            else MessageBox.Show("初始化通讯口失败,原因是:" + communicator.Msg, "异常");
        }

        private void uiButtonCancel_Click(object sender, EventArgs e)
        {
            // Disconnects whatever object is current, either the tested one or the constructor's,
            // before closing with bCreate false.
            if (communicator != null) communicator.Disconnect();
            bCreate = false;
            this.Close();
        }

        /// <summary>
        /// Shared by all six radio buttons. Switching type raises it for both the button turning
        /// off and the one turning on, so each case acts only while a button of its own group is
        /// checked.
        /// </summary>
        private void rButton_CheckedChanged(object sender, EventArgs e)
        {
            uiButtonCreate.Enabled = false;
            if (communicator != null) communicator.Disconnect();

            RadioButton rButtonTxt = sender as RadioButton;
            switch (rButtonTxt.Name)
            {
                case "rButtonUART":
                case "rButtonModbusRTU":
                    if (rButtonUART.Checked || rButtonModbusRTU.Checked)
                    {
                        uiLabelIP.Visible = true;
                        // Serial types show the COM-port combo box and reuse the second row for
                        // the baud rate.
                        uiLabelIP.Text = "COM口";
                        uiIPTextBox.Visible = false;
                        uiComboBoxPort.Visible = true;
                        uiTextBoxPath.Visible = false;

                        uiLabelPort.Visible = true;
                        uiLabelPort.Text = "波特率";
                        uiTextBoxPort.Visible = true;
                        uiButtonCreate.Enabled = false;
                    }

                    break;
                case "rButtonTCPServer":
                case "rButtonTCPClient":
                case "rButtonModbusTCP":
                    if (rButtonTCPServer.Checked || rButtonTCPClient.Checked || rButtonModbusTCP.Checked)
                    {
                        uiLabelIP.Visible = true;
                        uiLabelIP.Text = "地址";
                        uiIPTextBox.Visible = true;
                        uiComboBoxPort.Visible = false;
                        uiTextBoxPath.Visible = false;

                        uiLabelPort.Visible = true;
                        uiLabelPort.Text = "端口";
                        uiTextBoxPort.Visible = true;
                        uiButtonCreate.Enabled = false;
                    }
                    break;
                case "rButtonMonitor":
                    if (rButtonMonitor.Checked)
                    {
                        uiLabelIP.Visible = true;
                        // The monitor uses both rows for file names: the watched file in the path
                        // box and the write file in the port box.
                        uiLabelIP.Text = "监控文件";
                        uiIPTextBox.Visible = false;
                        uiComboBoxPort.Visible = false;
                        uiTextBoxPath.Visible = true;

                        uiLabelPort.Visible = true;
                        uiLabelPort.Text = "写入文件";
                        uiTextBoxPort.Visible = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the port list on every click from SerialPortStream.GetPortNames and clears the
        /// old text, so a port that has gone away is not kept. It is also called from Enter with a
        /// null MouseEventArgs, which works because e is never read.
        /// </summary>
        private void uiComboBoxPort_MouseClick(object sender, MouseEventArgs e)
        {
            uiButtonCreate.Enabled = false;
            uiComboBoxPort.Text = string.Empty;
            uiComboBoxPort.Items.Clear();
            using SerialPortStream serialPortStream = new SerialPortStream();
            string[] ports = serialPortStream.GetPortNames();
            for (int i = 0; i < ports.Length; i++)
            {
                uiComboBoxPort.Items.Add(ports[i]);
            }
        }

        /// <summary>
        /// Any change to the port, baud rate or write file withdraws the last test result.
        /// </summary>
        private void uiTextBoxPort_TextChanged(object sender, EventArgs e)
        {
            uiButtonCreate.Enabled = false;
        }

        /// <summary>
        /// Clicking the address box also withdraws the test result.
        /// </summary>
        private void uiIPTextBox_MouseClick(object sender, MouseEventArgs e)
        {
            uiButtonCreate.Enabled = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// uiComboBoxPort, uiIPTextBox and uiTextBoxPath share location (191, 108);
        /// rButton_CheckedChanged makes one of them visible for the chosen type.
        /// </summary>
        private void InitializeComponent()
        {
            uiLabelIP = new Label();
            uiLabelPort = new Label();
            uiButtonCancel = new Button();
            uiTextBoxPort = new TextBox();
            rButtonUART = new RadioButton();
            rButtonTCPServer = new RadioButton();
            rButtonTCPClient = new RadioButton();
            uiButtonCreate = new Button();
            uiButtonTest = new Button();
            uiComboBoxPort = new ComboBox();
            uiIPTextBox = new TextBox();
            uiTextBoxPath = new TextBox();
            rButtonMonitor = new RadioButton();
            rButtonModbusRTU = new RadioButton();
            rButtonModbusTCP = new RadioButton();
            SuspendLayout();
            // 
            // uiLabelIP
            // 
            uiLabelIP.Font = new Font("宋体", 12F);
            uiLabelIP.ForeColor = Color.FromArgb(48, 48, 48);
            uiLabelIP.Location = new Point(84, 111);
            uiLabelIP.Name = "uiLabelIP";
            uiLabelIP.Size = new Size(100, 23);
            uiLabelIP.TabIndex = 1;
            uiLabelIP.Text = "地址";
            // 
            // uiLabelPort
            // 
            uiLabelPort.Font = new Font("宋体", 12F);
            uiLabelPort.ForeColor = Color.FromArgb(48, 48, 48);
            uiLabelPort.Location = new Point(84, 177);
            uiLabelPort.Name = "uiLabelPort";
            uiLabelPort.Size = new Size(100, 23);
            uiLabelPort.TabIndex = 2;
            uiLabelPort.Text = "端口";
            // 
            // uiButtonCancel
            // 
            uiButtonCancel.Font = new Font("宋体", 12F);
            uiButtonCancel.Location = new Point(343, 234);
            uiButtonCancel.MinimumSize = new Size(1, 1);
            uiButtonCancel.Name = "uiButtonCancel";
            uiButtonCancel.Size = new Size(100, 35);
            uiButtonCancel.TabIndex = 4;
            uiButtonCancel.Text = "取消";
            uiButtonCancel.Click += uiButtonCancel_Click;
            // 
            // uiTextBoxPort
            // 
            uiTextBoxPort.Font = new Font("宋体", 12F);
            uiTextBoxPort.Location = new Point(191, 175);
            uiTextBoxPort.Margin = new Padding(4, 5, 4, 5);
            uiTextBoxPort.MinimumSize = new Size(1, 16);
            uiTextBoxPort.Name = "uiTextBoxPort";
            uiTextBoxPort.Size = new Size(205, 26);
            uiTextBoxPort.TabIndex = 5;
            uiTextBoxPort.TextChanged += uiTextBoxPort_TextChanged;
            // 
            // rButtonUART
            // 
            rButtonUART.Font = new Font("宋体", 12F);
            rButtonUART.Location = new Point(34, 12);
            rButtonUART.MinimumSize = new Size(1, 1);
            rButtonUART.Name = "rButtonUART";
            rButtonUART.Size = new Size(150, 29);
            rButtonUART.TabIndex = 6;
            rButtonUART.Text = "串口通讯";
            // 
            // rButtonTCPServer
            // 
            rButtonTCPServer.Font = new Font("宋体", 12F);
            rButtonTCPServer.Location = new Point(34, 47);
            rButtonTCPServer.MinimumSize = new Size(1, 1);
            rButtonTCPServer.Name = "rButtonTCPServer";
            rButtonTCPServer.Size = new Size(150, 29);
            rButtonTCPServer.TabIndex = 7;
            rButtonTCPServer.Text = "TCP服务器";
            // 
            // rButtonTCPClient
            // 
            rButtonTCPClient.Font = new Font("宋体", 12F);
            rButtonTCPClient.Location = new Point(191, 47);
            rButtonTCPClient.MinimumSize = new Size(1, 1);
            rButtonTCPClient.Name = "rButtonTCPClient";
            rButtonTCPClient.Size = new Size(150, 29);
            rButtonTCPClient.TabIndex = 8;
            rButtonTCPClient.Text = "TCP客户端";
            // 
            // uiButtonCreate
            // 
            uiButtonCreate.Enabled = false;
            uiButtonCreate.Font = new Font("宋体", 12F);
            uiButtonCreate.Location = new Point(191, 234);
            uiButtonCreate.MinimumSize = new Size(1, 1);
            uiButtonCreate.Name = "uiButtonCreate";
            uiButtonCreate.Size = new Size(100, 35);
            uiButtonCreate.TabIndex = 9;
            uiButtonCreate.Text = "创建";
            uiButtonCreate.Click += uiButtonCreate_Click;
            // 
            // uiButtonTest
            // 
            uiButtonTest.Font = new Font("宋体", 12F);
            uiButtonTest.Location = new Point(31, 234);
            uiButtonTest.MinimumSize = new Size(1, 1);
            uiButtonTest.Name = "uiButtonTest";
            uiButtonTest.Size = new Size(100, 35);
            uiButtonTest.TabIndex = 10;
            uiButtonTest.Text = "测试";
            uiButtonTest.Click += uiButtonTest_Click;
            // 
            // uiComboBoxPort
            // 
            uiComboBoxPort.Font = new Font("宋体", 12F);
            uiComboBoxPort.Location = new Point(191, 108);
            uiComboBoxPort.Margin = new Padding(4, 5, 4, 5);
            uiComboBoxPort.MinimumSize = new Size(63, 0);
            uiComboBoxPort.Name = "uiComboBoxPort";
            uiComboBoxPort.Size = new Size(205, 24);
            uiComboBoxPort.TabIndex = 11;
            uiComboBoxPort.MouseClick += uiComboBoxPort_MouseClick;
            // Mono's ComboBox never raises MouseClick, so entering the box fills it too.
            uiComboBoxPort.Enter += (s, e) => uiComboBoxPort_MouseClick(s, null);
            // 
            // uiIPTextBox
            // 
            uiIPTextBox.Font = new Font("宋体", 12F);
            uiIPTextBox.Location = new Point(191, 108);
            uiIPTextBox.Margin = new Padding(4, 5, 4, 5);
            uiIPTextBox.MinimumSize = new Size(1, 1);
            uiIPTextBox.Name = "uiIPTextBox";
            uiIPTextBox.Size = new Size(205, 26);
            uiIPTextBox.TabIndex = 12;
            uiIPTextBox.MouseClick += uiIPTextBox_MouseClick;
            // 
            // uiTextBoxPath
            // 
            uiTextBoxPath.Font = new Font("宋体", 12F);
            uiTextBoxPath.Location = new Point(191, 108);
            uiTextBoxPath.Margin = new Padding(4, 5, 4, 5);
            uiTextBoxPath.MinimumSize = new Size(1, 16);
            uiTextBoxPath.Name = "uiTextBoxPath";
            uiTextBoxPath.Size = new Size(205, 26);
            uiTextBoxPath.TabIndex = 13;
            // 
            // rButtonMonitor
            // 
            rButtonMonitor.Font = new Font("宋体", 12F);
            rButtonMonitor.Location = new Point(191, 12);
            rButtonMonitor.MinimumSize = new Size(1, 1);
            rButtonMonitor.Name = "rButtonMonitor";
            rButtonMonitor.Size = new Size(150, 29);
            rButtonMonitor.TabIndex = 14;
            rButtonMonitor.Text = "本地监控";
            // 
            // rButtonModbusRTU
            // 
            rButtonModbusRTU.Font = new Font("宋体", 12F);
            rButtonModbusRTU.Location = new Point(322, 12);
            rButtonModbusRTU.MinimumSize = new Size(1, 1);
            rButtonModbusRTU.Name = "rButtonModbusRTU";
            rButtonModbusRTU.Size = new Size(150, 29);
            rButtonModbusRTU.TabIndex = 15;
            rButtonModbusRTU.Text = "Modbus RTU";
            // 
            // rButtonModbusTCP
            // 
            rButtonModbusTCP.Font = new Font("宋体", 12F);
            rButtonModbusTCP.Location = new Point(322, 47);
            rButtonModbusTCP.MinimumSize = new Size(1, 1);
            rButtonModbusTCP.Name = "rButtonModbusTCP";
            rButtonModbusTCP.Size = new Size(150, 29);
            rButtonModbusTCP.TabIndex = 16;
            rButtonModbusTCP.Text = "Modbus TCP";
            // 
            // CreateCommunicatorForm
            // 
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(484, 285);
            ControlBox = false;
            Controls.Add(rButtonModbusTCP);
            Controls.Add(rButtonModbusRTU);
            Controls.Add(rButtonMonitor);
            Controls.Add(uiTextBoxPath);
            Controls.Add(uiIPTextBox);
            Controls.Add(uiComboBoxPort);
            Controls.Add(uiTextBoxPort);
            Controls.Add(uiButtonTest);
            Controls.Add(uiButtonCreate);
            Controls.Add(rButtonTCPClient);
            Controls.Add(rButtonTCPServer);
            Controls.Add(rButtonUART);
            Controls.Add(uiButtonCancel);
            Controls.Add(uiLabelPort);
            Controls.Add(uiLabelIP);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "CreateCommunicatorForm";
            Text = "创建通讯";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
