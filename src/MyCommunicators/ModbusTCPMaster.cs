namespace MyCommunicators
{
    // TODO(issue 6): Modbus TCP master: requests wrapped in an MBAP header.
    public class ModbusTCPMaster : BaseCommunicator
    {
        public ModbusTCPMaster(string name) : base(name)
        {
        }

        public override bool Connect() => throw new NotImplementedException();
        public override void Disconnect() => throw new NotImplementedException();
        public override bool SendMessage(string message) => throw new NotImplementedException();
        public override bool SendMessage(byte[] data) => throw new NotImplementedException();
    }
}
