/*
 * Runs a TCP listener whose accept thread adds each client to a shared list and starts a reader
 * thread for that client. Readers raise every received chunk and drop their client when it closes
 * or fails. The clients list is guarded by locking on it, so accept, read, send and Disconnect can
 * run on different threads. Connect first calls Disconnect, so reconnecting replaces the old
 * listener and clients.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MyCommunicators
{
    /// <summary>
    /// TCP server: listens on 地址:端口 and accepts any number of clients. Every chunk read from
    /// any client is raised as a message; a send goes to all connected clients.
    /// </summary>
    public class TCPServer : BaseCommunicator
    {
        private TcpListener listener;
        private readonly List<TcpClient> clients = new List<TcpClient>();

        public TCPServer(string name) : base(name)
        {
        }

        public override bool Connect()
        {
            Disconnect();
            // The port must parse as an integer from 1 to 65535; for example "0" or "70000" fails
            // here, before any listener is made.
            if (!int.TryParse(Convert.ToString(CommunicatorConnections["端口"]), out int port) || port < 1 || port > 65535)
            {
                Msg = "端口号无效";
                return false;
            }
            if (!IPAddress.TryParse(Convert.ToString(CommunicatorConnections["地址"]), out IPAddress address))
            {
                Msg = "地址无效";
                return false;
            }
            var tcp = new TcpListener(address, port);
            try
            {
                tcp.Start();
            }
            catch (Exception ex)
            {
                Msg = "监听失败," + ex.Message;
                return false;
            }
            // Assigned only after Start succeeds, so a failed start leaves listener null from the
            // Disconnect above.
            listener = tcp;
            new Thread(() => Accept(tcp)) { IsBackground = true }.Start();
            return true;
        }

        private void Accept(TcpListener tcp)
        {
            try
            {
                while (true)
                {
                    var client = tcp.AcceptTcpClient();
                    lock (clients) clients.Add(client);
                    new Thread(() => Receive(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // Disconnect stops the listener under the blocked Accept; the thread just ends.
            }
        }

        private void Receive(TcpClient client)
        {
            var buffer = new byte[4096];
            try
            {
                int count;
                // Read returns 0 when the peer closes, which ends the loop. The 4096-byte buffer
                // is reused for every read, so only its first count bytes belong to the current
                // chunk.
                while ((count = client.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                    OnMessageReceived(buffer, count);
            }
            catch (Exception)
            {
            }
            // The client left or was closed: it gets no more sends.
            lock (clients) clients.Remove(client);
            client.Close();
        }

        public override void Disconnect()
        {
            // Stopping the listener makes the blocked AcceptTcpClient throw, which ends the accept
            // thread; closing each client likewise ends its Receive loop.
            listener?.Stop();
            listener = null;
            lock (clients)
            {
                foreach (var client in clients) client.Close();
                clients.Clear();
            }
        }

        public override bool SendMessage(string message) => SendMessage(Encoding.UTF8.GetBytes(message));

        /// <summary>
        /// True when at least one client got the data.
        /// </summary>
        public override bool SendMessage(byte[] data)
        {
            int sent = 0;
            lock (clients)
            {
                foreach (var client in clients)
                {
                    try
                    {
                        client.GetStream().Write(data, 0, data.Length);
                        sent++;
                    }
                    catch (Exception ex)
                    {
                        Msg = "发送失败," + ex.Message;
                    }
                }
                // Msg keeps only the last failure. With no clients nothing is written, so sent
                // stays 0 and false is returned.
                if (clients.Count == 0) Msg = "没有已连接的客户端";
            }
            return sent > 0;
        }
    }
}
