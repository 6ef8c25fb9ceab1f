namespace MyCommunicators
{
    // TODO(issue 6): Modbus RTU master over a serial port.
    public class ModbusRTUMaster : BaseCommunicator
    {
        public ModbusRTUMaster(string name) : base(name)
        {
        }

        public override bool Connect() => throw new NotImplementedException();
        public override void Disconnect() => throw new NotImplementedException();
        public override bool SendMessage(string message) => throw new NotImplementedException();
        public override bool SendMessage(byte[] data) => throw new NotImplementedException();
    }
}
