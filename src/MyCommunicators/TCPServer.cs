namespace MyCommunicators
{
    // TODO(issue 6): TCP server (System.Net.Sockets): 地址 = host, 端口 = port; receives from each client, sends to all.
    public class TCPServer : BaseCommunicator
    {
        public TCPServer(string name) : base(name)
        {
        }

        public override bool Connect() => throw new NotImplementedException();
        public override void Disconnect() => throw new NotImplementedException();
        public override bool SendMessage(string message) => throw new NotImplementedException();
        public override bool SendMessage(byte[] data) => throw new NotImplementedException();
    }
}
