/*
 * Opens a serial port from the connection settings and starts a background thread that reads it
 * until the port closes, handing each chunk to OnMessageReceived; SendMessage writes to the same
 * port. Connect calls Disconnect first, so reconnecting closes the old port and ends that port's
 * read loop.
 */
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace MyCommunicators
{
    /// <summary>
    /// 串口: 地址 = port name, 端口 = baud rate. Every chunk read is raised as a message. A read
    /// thread is used instead of DataReceived, which Mono does not raise.
    /// </summary>
    public class UARTPort : BaseCommunicator
    {
        private SerialPort port;

        public UARTPort(string name) : base(name)
        {
        }

        public override bool Connect()
        {
            Disconnect();
            // A baud rate that is not an integer, or is zero or negative, fails before any port is
            // created; "9600" passes and "0" fails.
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
            // The field is set only after Open succeeds, so a failed open leaves it null and
            // SendMessage reports not connected.
            port = serial;
            // The thread takes the local port rather than the field, so it is tied to this port
            // even after a later Connect replaces the field.
            new Thread(() => Receive(serial)) { IsBackground = true }.Start();
            return true;
        }

        protected virtual void Receive(SerialPort serial)
        {
            var buffer = new byte[4096];
            // A timeout lets the thread see that Disconnect closed the port.
            serial.ReadTimeout = 200;
            while (serial.IsOpen)
            {
                try
                {
                    int count = serial.Read(buffer, 0, buffer.Length);
                    // The buffer is reused for every read, so only its first count bytes are new
                    // data.
                    if (count > 0) OnMessageReceived(buffer, count);
                }
                catch (TimeoutException)
                {
                }
                catch (Exception)
                {
                    // Any error other than a timeout ends the thread.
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
