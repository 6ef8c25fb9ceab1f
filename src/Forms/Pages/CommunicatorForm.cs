/*
 * Runs a communication test window: it shows a communicator's connection settings, sends typed
 * text or hex bytes with an appended CRC16, and logs sent and received messages with timestamps in
 * a read-only box. The parameterless constructor builds only the controls. The second constructor
 * views one given communicator and relabels the two setting fields for serial, TCP or
 * local-monitor types. The third edits a test step, picks the communicator by name from a
 * dictionary and writes the step back on close. Received text arrives through the communicator's
 * MessageReceived event, and Subscribe and Unsubscribe keep the handler attached to the current
 * communicator only.
 */
using MyCommunicators;
using RJCP.IO.Ports;
using System;
using System.Linq;
using System.Windows.Forms;
using ReaLTaiizor.Forms;

namespace MyVision.Forms.Pages
{
    public class CommunicatorForm : MaterialForm
    {
        Label label3;
        TableLayoutPanel tableLayoutPanel1;
        TableLayoutPanel tableLayoutPanel2;
        GroupBox grpSetting;
        TextBox txtIP;
        TextBox txtPort;
        Label lblPort;
        ComboBox cmbIP;
        Label lblIP;
        TextBox txtSendMsg;
        GroupBox grpReceive;
        TextBox txtReceiveMsg;
        Button btnSend;
        Button btnRuleSend;
        /// <summary>
        /// Null in the parameterless form, and while no dictionary entry is selected; the send
        /// handlers and Subscribe/Unsubscribe check for null first.
        /// </summary>
        private BaseCommunicator communicator { get; set; }
        private System.ComponentModel.IContainer components = null;

        public CommunicatorForm()
        {
            InitializeComponent();
        }

        public CommunicatorForm(BaseCommunicator communicator, string name)
        {
            InitializeComponent();
            // With a null communicator the form returns early: fields stay editable, the title is
            // unset and no handler is attached, so both send buttons do nothing.
            if (communicator == null)
            {
                return;
            }

            // In this mode the setting fields only display the communicator's stored values and
            // cannot be edited.
            cmbIP.Enabled = false;
            txtIP.Enabled = false;
            txtPort.Enabled = false;
            this.Text = name;
            //串口通讯
            if (communicator is UARTPort)
            {
                using SerialPortStream ports = new SerialPortStream();
                // The combo is filled with ports present on this machine, but its Text is then set
                // from the stored address, so a port missing from the list still shows.
                var portNames = ports.GetPortNames();
                for (int i = 0; i < portNames.Length; i++)
                {
                    cmbIP.Items.Add(portNames[i]);
                }
                cmbIP.Text = communicator.CommunicatorConnections["地址"]?.ToString();
                txtPort.Text = communicator.CommunicatorConnections["端口"]?.ToString();

                txtIP.Visible = false;
                cmbIP.Visible = true;
                lblIP.Text = "COM口";
                lblPort.Text = "波特率";

            }
            //TCP客户端/服务端通讯
            else if (communicator is TCPClient || communicator is TCPServer)
            {
                txtIP.Text = communicator.CommunicatorConnections["地址"]?.ToString();
                txtPort.Text = communicator.CommunicatorConnections["端口"]?.ToString();
                txtIP.Visible = true;
                cmbIP.Visible = false;
                lblIP.Text = "地址";
                lblPort.Text = "端口";
            }
            else if(communicator is LocalMonitor)
            {
                // A local monitor stores its two paths under the same address and port keys; only
                // the labels change.
                txtIP.Text = communicator.CommunicatorConnections["地址"]?.ToString();
                txtPort.Text = communicator.CommunicatorConnections["端口"]?.ToString();
                txtIP.Visible = true;
                cmbIP.Visible = false;
                lblIP.Text = "监控文件";
                lblPort.Text = "写入文件";
            }

            this.communicator = communicator;
            // Subscribe reads the field, so it must run after the assignment above.
            this.Subscribe();
        }
        /// <summary>
        /// The 通讯测试 step's editor: cmbIP picks the communicator, txtPort holds the timeout,
        /// txtSendMsg the text to send; 发送 tries it and the reply shows in 通讯记录. Closing saves
        /// the step to path.
        /// </summary>
        public CommunicatorForm(System.Collections.Concurrent.ConcurrentDictionary<string, BaseCommunicator> dicCommunicators, MyProcesses.Communicators.CommunicatorConfig config, string path)
        {
            InitializeComponent();
            this.Text = config.strProcessName;
            txtIP.Visible = false;
            lblIP.Text = "通讯";
            lblPort.Text = "超时(ms)";
            // Restricting the combo to its list means cmbIP.Text is always a dictionary key or
            // empty.
            cmbIP.DropDownStyle = ComboBoxStyle.DropDownList;
            // Attached before the items and SelectedItem are set, so selecting the configured name
            // on the next lines already subscribes to that communicator.
            cmbIP.SelectedIndexChanged += (s, e) =>
            {
                // Detaching first keeps the previously chosen communicator from writing into this
                // log.
                Unsubscribe();
                communicator = dicCommunicators.TryGetValue(cmbIP.Text, out var c) ? c : null;
                Subscribe();
            };
            cmbIP.Items.AddRange(dicCommunicators.Keys.ToArray());
            cmbIP.SelectedItem = config.CommunicatorName;
            txtPort.Text = config.Timeout.ToString();
            txtSendMsg.Text = config.SendText;
            // Saves on every close, whatever the cause. The timeout is overwritten only when it
            // parses as a positive integer, so "0", "-5" or "abc" keep the old value.
            FormClosing += (s, e) =>
            {
                config.CommunicatorName = cmbIP.Text;
                config.SendText = txtSendMsg.Text;
                if (int.TryParse(txtPort.Text, out int timeout) && timeout > 0) config.Timeout = timeout;
                config.Save(System.IO.Path.GetDirectoryName(path));
            };
        }
        /// <summary>
        /// Wired in InitializeComponent, so in the step-editing constructor this runs before the
        /// saving handler added later.
        /// </summary>
        private void CommunicatorForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            Unsubscribe();
        }
        /// <summary>
        /// Any exception from detaching is only written to debug output.
        /// </summary>
        public void Unsubscribe()
        {
            try
            {
                if (communicator == null)
                {
                    return;
                }
                communicator.MessageReceived -= ShowReceiveMsg;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("错误: " + ex.Message);
            }
        }
        public void Subscribe()
        {
            try
            {
                if (communicator == null)
                {
                    return;
                }
                // Removing before adding keeps repeated calls from attaching the handler twice, so
                // each message is logged once.
                communicator.MessageReceived -= ShowReceiveMsg;
                communicator.MessageReceived += ShowReceiveMsg;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("错误: " + ex.Message);
            }
        }
        /// <summary>
        /// May be raised on the communicator's thread; Invoke marshals to the UI thread and blocks
        /// the caller until the line is appended. Each entry is the tag, the time to
        /// ten-thousandths of a second, a colon and the text, followed by CRLF, with the box
        /// scrolled to the end.
        /// </summary>
        private void ShowReceiveMsg(string strReceiveMsg)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<string>(msg =>
                {
                    txtReceiveMsg.AppendText("[接收]" + DateTime.Now.ToString("HH:mm:ss.ffff") + "：" + msg);
                    txtReceiveMsg.AppendText("\r\n");
                    txtReceiveMsg.SelectionStart = txtReceiveMsg.Text.Length;
                    txtReceiveMsg.ScrollToCaret();
                }), strReceiveMsg);
            }
            else
            {
                txtReceiveMsg.AppendText("[接收]" + DateTime.Now.ToString("HH:mm:ss.ffff") + "：" + strReceiveMsg);
                txtReceiveMsg.AppendText("\r\n");
                txtReceiveMsg.SelectionStart = txtReceiveMsg.Text.Length;
                txtReceiveMsg.ScrollToCaret();
            }
        }
        /// <summary>
        /// Same log format as received messages, tagged as sent; called only after a send reports
        /// success.
        /// </summary>
        private void ShowSendMsg(string strSendMsg)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<string>(msg =>
                {
                    txtReceiveMsg.AppendText("[发送]" + DateTime.Now.ToString("HH:mm:ss.ffff") + "：" + msg);
                    txtReceiveMsg.AppendText("\r\n");
                    txtReceiveMsg.SelectionStart = txtReceiveMsg.Text.Length;
                    txtReceiveMsg.ScrollToCaret();
                }), strSendMsg);
            }
            else
            {
                txtReceiveMsg.AppendText("[发送]" + DateTime.Now.ToString("HH:mm:ss.ffff") + "：" + strSendMsg);
                txtReceiveMsg.AppendText("\r\n");
                txtReceiveMsg.SelectionStart = txtReceiveMsg.Text.Length;
                txtReceiveMsg.ScrollToCaret();
            }
        }

        private void btnSend_Click(object sender, EventArgs e)
        {
            if (communicator == null)
            {
                return;
            }

            // A failed send leaves no entry in the log.
            if (communicator.SendMessage(txtSendMsg.Text))
            {
                ShowSendMsg(txtSendMsg.Text);
            }
        }

        private void btnRuleSend_Click(object sender, EventArgs e)
        {
            if (communicator == null)
            {
                return;
            }

            var msg = txtSendMsg.Text;

            // 1. 解析数据
            byte[] data;
            try
            {
                // Each space-separated token is parsed as one base-16 byte, so "1 3 0 0 0 1" gives
                // 01 03 00 00 00 01. A token that is not hex, or is above FF, throws and shows the
                // hint. Empty input gives zero bytes and a CRC over nothing.
                data = msg.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                          .Select(hex => Convert.ToByte(hex, 16))
                          .ToArray();
            }
            catch (Exception)
            {
                MessageBox.Show("发送内容须为空格分隔的十六进制字节,如 01 03 00 00 00 01", "异常");
                return;
            }
            // Written back two digits a byte, so "1 3" is sent as the 01 03 its checksum covers.
            msg = string.Join(" ", data.Select(b => b.ToString("X2")));

            // 2. 计算 CRC16
            ushort crc = BaseCommunicator.CRC16Calculate(data, data.Length);

            // 3. 格式化 CRC16
            string crcHex = crc.ToString("X4");
            // Splits the four digits into two bytes, high byte first: 1A2B becomes "1A 2B".
            crcHex = crcHex.Insert(2, " ");

            // 4. 组合最终数据
            data = BaseCommunicator.strToHexByte(msg + " " + crcHex);

            // strToHexByte turns the combined text back into bytes, so the payload is the parsed
            // bytes followed by the two CRC bytes, matching the logged text.
            if (communicator.SendMessage(data))
            {
                ShowSendMsg(msg + " " + crcHex);
            }
        }

        /// <summary>
        /// Only the designer container is disposed here; the communicator is left to its owner.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Stacks five rows: settings (100 px), the label (20), the send box (30), the buttons (40)
        /// and the log filling the rest. Both button clicks and the unsubscribing close handler are
        /// wired here.
        /// </summary>
        private void InitializeComponent()
        {
            label3 = new Label();
            tableLayoutPanel1 = new TableLayoutPanel();
            grpReceive = new GroupBox();
            txtReceiveMsg = new TextBox();
            txtSendMsg = new TextBox();
            grpSetting = new GroupBox();
            txtIP = new TextBox();
            txtPort = new TextBox();
            lblPort = new Label();
            cmbIP = new ComboBox();
            lblIP = new Label();
            tableLayoutPanel2 = new TableLayoutPanel();
            btnRuleSend = new Button();
            btnSend = new Button();
            tableLayoutPanel1.SuspendLayout();
            grpReceive.SuspendLayout();
            grpSetting.SuspendLayout();
            tableLayoutPanel2.SuspendLayout();
            SuspendLayout();
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Dock = DockStyle.Fill;
            label3.Location = new System.Drawing.Point(3, 100);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(669, 20);
            label3.TabIndex = 18;
            label3.Text = "发送信息";
            label3.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.ColumnCount = 1;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Controls.Add(grpReceive, 0, 4);
            tableLayoutPanel1.Controls.Add(txtSendMsg, 0, 2);
            tableLayoutPanel1.Controls.Add(grpSetting, 0, 0);
            tableLayoutPanel1.Controls.Add(tableLayoutPanel2, 0, 3);
            tableLayoutPanel1.Controls.Add(label3, 0, 1);
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Location = new System.Drawing.Point(3, 64);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 5;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 100F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 40F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Size = new System.Drawing.Size(675, 334);
            tableLayoutPanel1.TabIndex = 26;
            // 
            // grpReceive
            // 
            grpReceive.Controls.Add(txtReceiveMsg);
            grpReceive.Dock = DockStyle.Fill;
            grpReceive.Location = new System.Drawing.Point(3, 193);
            grpReceive.Name = "grpReceive";
            grpReceive.Size = new System.Drawing.Size(669, 138);
            grpReceive.TabIndex = 30;
            grpReceive.TabStop = false;
            grpReceive.Text = "通讯记录";
            // 
            // txtReceiveMsg
            // 
            txtReceiveMsg.Dock = DockStyle.Fill;
            txtReceiveMsg.Location = new System.Drawing.Point(3, 23);
            txtReceiveMsg.Multiline = true;
            txtReceiveMsg.Name = "txtReceiveMsg";
            txtReceiveMsg.ReadOnly = true;
            txtReceiveMsg.ScrollBars = ScrollBars.Both;
            txtReceiveMsg.Size = new System.Drawing.Size(663, 112);
            txtReceiveMsg.TabIndex = 0;
            // 
            // txtSendMsg
            // 
            txtSendMsg.Dock = DockStyle.Fill;
            txtSendMsg.Location = new System.Drawing.Point(3, 123);
            txtSendMsg.Name = "txtSendMsg";
            txtSendMsg.Size = new System.Drawing.Size(669, 27);
            txtSendMsg.TabIndex = 29;
            // 
            // grpSetting
            // 
            grpSetting.Controls.Add(txtIP);
            grpSetting.Controls.Add(txtPort);
            grpSetting.Controls.Add(lblPort);
            grpSetting.Controls.Add(cmbIP);
            grpSetting.Controls.Add(lblIP);
            grpSetting.Dock = DockStyle.Fill;
            grpSetting.Location = new System.Drawing.Point(3, 3);
            grpSetting.Name = "grpSetting";
            grpSetting.Size = new System.Drawing.Size(669, 94);
            grpSetting.TabIndex = 28;
            grpSetting.TabStop = false;
            grpSetting.Text = "通讯配置";
            // 
            // txtIP
            // 
            txtIP.Location = new System.Drawing.Point(79, 22);
            txtIP.Name = "txtIP";
            txtIP.Size = new System.Drawing.Size(100, 27);
            txtIP.TabIndex = 7;
            // 
            // txtPort
            // 
            txtPort.Location = new System.Drawing.Point(79, 60);
            txtPort.Name = "txtPort";
            txtPort.Size = new System.Drawing.Size(100, 27);
            txtPort.TabIndex = 6;
            // 
            // lblPort
            // 
            lblPort.AutoSize = true;
            lblPort.Location = new System.Drawing.Point(13, 63);
            lblPort.Name = "lblPort";
            lblPort.Size = new System.Drawing.Size(39, 20);
            lblPort.TabIndex = 4;
            lblPort.Text = "端口";
            // 
            // cmbIP
            // 
            cmbIP.FormattingEnabled = true;
            cmbIP.Location = new System.Drawing.Point(79, 21);
            cmbIP.Name = "cmbIP";
            cmbIP.Size = new System.Drawing.Size(100, 28);
            cmbIP.TabIndex = 1;
            // 
            // lblIP
            // 
            lblIP.AutoSize = true;
            lblIP.Location = new System.Drawing.Point(13, 26);
            lblIP.Name = "lblIP";
            lblIP.Size = new System.Drawing.Size(39, 20);
            lblIP.TabIndex = 0;
            lblIP.Text = "地址";
            // 
            // tableLayoutPanel2
            // 
            tableLayoutPanel2.ColumnCount = 3;
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80F));
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80F));
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel2.Controls.Add(btnRuleSend, 1, 0);
            tableLayoutPanel2.Controls.Add(btnSend, 0, 0);
            tableLayoutPanel2.Dock = DockStyle.Fill;
            tableLayoutPanel2.Location = new System.Drawing.Point(3, 153);
            tableLayoutPanel2.Name = "tableLayoutPanel2";
            tableLayoutPanel2.RowCount = 1;
            tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel2.Size = new System.Drawing.Size(669, 34);
            tableLayoutPanel2.TabIndex = 27;
            // 
            // btnRuleSend
            // 
            btnRuleSend.Dock = DockStyle.Fill;
            btnRuleSend.Location = new System.Drawing.Point(83, 3);
            btnRuleSend.Name = "btnRuleSend";
            btnRuleSend.Size = new System.Drawing.Size(74, 28);
            btnRuleSend.TabIndex = 14;
            btnRuleSend.Text = "校验发送";
            btnRuleSend.UseVisualStyleBackColor = true;
            btnRuleSend.Click += btnRuleSend_Click;
            // 
            // btnSend
            // 
            btnSend.Dock = DockStyle.Fill;
            btnSend.Location = new System.Drawing.Point(3, 3);
            btnSend.Name = "btnSend";
            btnSend.Size = new System.Drawing.Size(74, 28);
            btnSend.TabIndex = 12;
            btnSend.Text = "发送";
            btnSend.UseVisualStyleBackColor = true;
            btnSend.Click += btnSend_Click;
            // 
            // CommunicatorForm
            // 
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new System.Drawing.Size(681, 401);
            Controls.Add(tableLayoutPanel1);
            Name = "CommunicatorForm";
            FormClosing += CommunicatorForm_FormClosing;
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            grpReceive.ResumeLayout(false);
            grpReceive.PerformLayout();
            grpSetting.ResumeLayout(false);
            grpSetting.PerformLayout();
            tableLayoutPanel2.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
