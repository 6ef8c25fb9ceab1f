using System.IO.Ports;
using System.Text;
using System.Threading;

namespace MyCommunicators
{
    /// <summary>
    /// Modbus RTU master over a serial port: 地址 = port name, 端口 = baud rate. A request without
    /// its CRC gets it appended (high byte first, as CRC16Calculate gives it); a frame that already
    /// ends with its CRC (as 校验发送 sends it) goes out as it is. A reply is raised whole, once
    /// the line has been quiet for a moment.
    /// </summary>
    public class ModbusRTUMaster : BaseCommunicator
    {
        private SerialPort port;

        public ModbusRTUMaster(string name) : base(name)
        {
        }

        public override bool Connect()
        {
            Disconnect();
            if (!int.TryParse(Convert.ToString(CommunicatorConnections["端口"]), out int baudRate) || baudRate <= 0)
            {
                Msg = "波特率无效";
                return false;
            }
            var serial = new SerialPort(Convert.ToString(CommunicatorConnections["地址"]), baudRate);
            try
            {
                serial.Open();
            }
            catch (Exception ex)
            {
                Msg = "打开串口失败," + ex.Message;
                return false;
            }
            port = serial;
            new Thread(() => Receive(serial)) { IsBackground = true }.Start();
            return true;
        }

        private void Receive(SerialPort serial)
        {
            var frame = new List<byte>();
            var buffer = new byte[256];
            // The read timeout is the silence that ends a frame.
            serial.ReadTimeout = 50;
            while (serial.IsOpen)
            {
                try
                {
                    int count = serial.Read(buffer, 0, buffer.Length);
                    frame.AddRange(buffer.Take(count));
                }
                catch (TimeoutException)
                {
                    if (frame.Count == 0) continue;
                    OnMessageReceived(frame.ToArray(), frame.Count);
                    frame.Clear();
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        public override void Disconnect()
        {
            port?.Close();
            port = null;
        }

        public override bool SendMessage(string message) => SendMessage(Encoding.UTF8.GetBytes(message));

        public override bool SendMessage(byte[] data)
        {
            try
            {
                if (port == null)
                {
                    Msg = "未连接";
                    return false;
                }
                int length = data.Length;
                if (length < 3 || CRC16Calculate(data, length - 2) != (data[length - 2] << 8 | data[length - 1]))
                {
                    ushort crc = CRC16Calculate(data, length);
                    data = data.Concat(new[] { (byte)(crc >> 8), (byte)crc }).ToArray();
                }
                port.Write(data, 0, data.Length);
                return true;
            }
            catch (Exception ex)
            {
                Msg = "发送失败," + ex.Message;
                return false;
            }
        }
    }
}
