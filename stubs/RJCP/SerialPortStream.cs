// Stand-in for RJCP.SerialPortStream (not served): hands on to System.IO.Ports.
namespace RJCP.IO.Ports
{
    public class SerialPortStream
    {
        public string[] GetPortNames() => System.IO.Ports.SerialPort.GetPortNames();
    }
}
