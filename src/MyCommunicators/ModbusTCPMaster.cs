using System.Net.Sockets;

namespace MyCommunicators
{
    /// <summary>
    /// Modbus TCP master: 地址 = host, 端口 = port. A request is given RTU-style (unit id, function
    /// code, data, with or without the CRC) and goes out behind an MBAP header; each reply is
    /// raised RTU-style too: unit id, function code and data, without the rest of the header.
    /// </summary>
    public class ModbusTCPMaster : TCPClient
    {
        private ushort transactionId;

        public ModbusTCPMaster(string name) : base(name)
        {
        }

        /// <summary>
        /// Reads whole frames: the 6 header bytes up to the length field, then the length bytes
        /// (unit id and PDU), which are raised.
        /// </summary>
        protected override void Receive(TcpClient tcp)
        {
            try
            {
                var stream = tcp.GetStream();
                var header = new byte[6];
                while (ReadFull(stream, header, 6))
                {
                    int length = header[4] << 8 | header[5];
                    var frame = new byte[length];
                    if (!ReadFull(stream, frame, length)) break;
                    OnMessageReceived(frame, length);
                }
            }
            catch (Exception)
            {
                // Disconnect closes the socket under the blocked Read; the thread just ends.
            }
        }

        private static bool ReadFull(NetworkStream stream, byte[] buffer, int count)
        {
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(buffer, read, count - read)) <= 0) return false;
            return true;
        }

        public override bool SendMessage(byte[] data)
        {
            if (data.Length < 2)
            {
                Msg = "报文过短";
                return false;
            }
            // A trailing RTU CRC (as 校验发送 adds) has no place in Modbus TCP.
            int length = data.Length;
            if (length > 3 && CRC16Calculate(data, length - 2) == (data[length - 2] << 8 | data[length - 1])) length -= 2;
            transactionId++;
            var frame = new byte[6 + length];
            frame[0] = (byte)(transactionId >> 8);
            frame[1] = (byte)transactionId;
            // Bytes 2-3: protocol 0. Bytes 4-5: the length of what follows, unit id included.
            frame[4] = (byte)(length >> 8);
            frame[5] = (byte)length;
            Array.Copy(data, 0, frame, 6, length);
            return base.SendMessage(frame);
        }
    }
}
