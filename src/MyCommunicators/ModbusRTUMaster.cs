using System.IO.Ports;

namespace MyCommunicators
{
    /// <summary>
    /// Modbus RTU master over a serial port: 地址 = port name, 端口 = baud rate. A request without
    /// its CRC gets it appended (high byte first, as CRC16Calculate gives it); a frame that already
    /// ends with its CRC (as 校验发送 sends it) goes out as it is. A reply is raised whole, once
    /// the line has been quiet for a moment.
    /// </summary>
    public class ModbusRTUMaster : UARTPort
    {
        public ModbusRTUMaster(string name) : base(name)
        {
        }

        protected override void Receive(SerialPort serial)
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

        public override bool SendMessage(byte[] data)
        {
            int length = data.Length;
            if (length < 3 || CRC16Calculate(data, length - 2) != (data[length - 2] << 8 | data[length - 1]))
            {
                ushort crc = CRC16Calculate(data, length);
                data = data.Concat(new[] { (byte)(crc >> 8), (byte)crc }).ToArray();
            }
            return base.SendMessage(data);
        }
    }
}
