// Stand-in for RJCP.SerialPortStream (not served): hands on to System.IO.Ports.
namespace RJCP.IO.Ports
{
    public class SerialPortStream : System.IDisposable
    {
        public string[] GetPortNames() => System.IO.Ports.SerialPort.GetPortNames();

        // Holds no port here, so there is nothing to release.
        public void Dispose() { }
    }
}
