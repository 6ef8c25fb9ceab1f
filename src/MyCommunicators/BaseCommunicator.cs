using MyProcesses;

namespace MyCommunicators
{
    /// <summary>
    /// A link to the line. CommunicatorConnections holds 地址 and 端口, whose meaning depends on
    /// the kind (see CreateCommunicatorForm). Every message received is raised as text.
    /// </summary>
    public abstract class BaseCommunicator
    {
        public string Name;
        public string Msg = string.Empty;
        public ProcessParamCollection CommunicatorConnections = new ProcessParamCollection();
        public event Action<string> MessageReceived;

        protected BaseCommunicator(string name)
        {
            Name = name;
        }

        /// <summary>
        /// False with the reason in Msg when the link cannot be opened.
        /// </summary>
        public abstract bool Connect();
        public abstract void Disconnect();
        public abstract bool SendMessage(string message);
        public abstract bool SendMessage(byte[] data);

        protected void OnMessageReceived(string message) => MessageReceived?.Invoke(message);

        /// <summary>
        /// Received bytes as text: UTF-8 when they are valid UTF-8, otherwise one char per byte
        /// (Latin-1), so that a hex trigger such as "79 00 03 FF" can still be compared by bytes.
        /// </summary>
        protected void OnMessageReceived(byte[] data, int count)
        {
            string message;
            try
            {
                message = new System.Text.UTF8Encoding(false, true).GetString(data, 0, count);
            }
            catch (System.Text.DecoderFallbackException)
            {
                message = System.Text.Encoding.GetEncoding(28591).GetString(data, 0, count);
            }
            OnMessageReceived(message);
        }

        /// <summary>
        /// Modbus CRC-16 of the first length bytes, in wire order: the high byte of the result is
        /// sent first, e.g. 01 03 00 00 00 01 gives 0x840A.
        /// </summary>
        public static ushort CRC16Calculate(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return (ushort)((crc << 8) | (crc >> 8));
        }

        /// <summary>
        /// "57 42 5F 4F 4B" → its bytes; spaces are ignored.
        /// </summary>
        public static byte[] strToHexByte(string hexString)
        {
            hexString = hexString.Replace(" ", "");
            if (hexString.Length % 2 != 0) hexString += " ";
            byte[] bytes = new byte[hexString.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2).Trim(), 16);
            return bytes;
        }
    }
}
