namespace MyCommunicators
{
    // TODO(issue 6): 串口 (System.IO.Ports): 地址 = port name, 端口 = baud rate.
    public class UARTPort : BaseCommunicator
    {
        public UARTPort(string name) : base(name)
        {
        }

        public override bool Connect() => throw new NotImplementedException();
        public override void Disconnect() => throw new NotImplementedException();
        public override bool SendMessage(string message) => throw new NotImplementedException();
        public override bool SendMessage(byte[] data) => throw new NotImplementedException();
    }
}
