namespace MyCommunicators
{
    // TODO(issue 6): watches the 地址 file and raises each new content; sends by writing the 端口 file.
    public class LocalMonitor : BaseCommunicator
    {
        public LocalMonitor(string name) : base(name)
        {
        }

        public override bool Connect() => throw new NotImplementedException();
        public override void Disconnect() => throw new NotImplementedException();
        public override bool SendMessage(string message) => throw new NotImplementedException();
        public override bool SendMessage(byte[] data) => throw new NotImplementedException();
    }
}
