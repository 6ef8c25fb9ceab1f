/*
 * Opens a TCP socket to the configured host and port and starts a background thread that reads it
 * and raises each chunk as text. Sends write to the same socket. The client field is shared by
 * Connect, SendMessage and Disconnect, and Connect drops any earlier link first.
 */
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MyCommunicators
{
    /// <summary>
    /// TCP client: 地址 = host, 端口 = port. Every chunk read from the server is raised as a message.
    /// </summary>
    public class TCPClient : BaseCommunicator
    {
        private TcpClient client;

        public TCPClient(string name) : base(name)
        {
        }

        public override bool Connect()
        {
            Disconnect();
            // The port must parse and lie in 1..65535; for example "0" or "abc" fails here before
            // any socket exists.
            if (!int.TryParse(Convert.ToString(CommunicatorConnections["端口"]), out int port) || port < 1 || port > 65535)
            {
                Msg = "端口号无效";
                return false;
            }
            var tcp = new TcpClient();
            try
            {
                tcp.Connect(Convert.ToString(CommunicatorConnections["地址"]), port);
            }
            catch (Exception ex)
            {
                // The socket that failed to connect is closed, and client stays null.
                tcp.Close();
                Msg = "连接失败," + ex.Message;
                return false;
            }
            client = tcp;
            // The thread captures the local tcp, not the field, so after a reconnect an old thread
            // reads only its own socket.
            new Thread(() => Receive(tcp)) { IsBackground = true }.Start();
            return true;
        }

        protected virtual void Receive(TcpClient tcp)
        {
            var buffer = new byte[4096];
            try
            {
                int count;
                // Read returns 0 when the server closes the connection, which ends the loop.
                while ((count = tcp.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                    OnMessageReceived(buffer, count);
            }
            catch (Exception)
            {
                // Disconnect closes the socket under the blocked Read; the thread just ends.
            }
        }

        public override void Disconnect()
        {
            client?.Close();
            client = null;
        }

        public override bool SendMessage(string message) => SendMessage(Encoding.UTF8.GetBytes(message));

        public override bool SendMessage(byte[] data)
        {
            try
            {
                // Null before a successful Connect and after Disconnect.
                if (client == null)
                {
                    Msg = "未连接";
                    return false;
                }
                client.GetStream().Write(data, 0, data.Length);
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
