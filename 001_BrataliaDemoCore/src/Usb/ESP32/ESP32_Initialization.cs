/*
 * Manages the serial port owned by an ESP32_Protocol by listing port names and opening or closing
 * that port. OpenPort must run before any protocol command, because it sets the port name, the
 * baud rate and the "\n" line ending, and it attaches the receive handler.
 */
using System.IO.Ports;

namespace Bratalia.Demo.Core.Usb.ESP32;

public class ESP32_Initialization(ESP32_Protocol protocol)
{
    private readonly ESP32_Protocol _protocol = protocol ?? throw new ArgumentNullException(nameof(protocol));

    /// <summary>
    /// A failure while listing ports gives an empty array instead of an exception.
    /// </summary>
    private string[] LoadPorts()
    {
        try
        {
            return SerialPort.GetPortNames();
        }
        catch (Exception)
        {
            return Array.Empty<string>();
        }
    }

    public string[] GetAvailablePorts()
    {
        return LoadPorts();

    }

    public void OpenPort(string portName, int baudRate = 9600)// Open the selected serial port
    {
        // An open SerialPort rejects a new PortName, so it is closed first.
        if (_protocol._ESP32.IsOpen)
        {
            _protocol._ESP32.Close();
        }

        _protocol._ESP32.PortName = portName;
        _protocol._ESP32.BaudRate = baudRate;
        _protocol._ESP32.NewLine = "\n";
        // The handler is removed before it is added, so reopening never attaches it twice.
        _protocol.SubscribeDataReceive();//<- Subscribed
        try
        {
            _protocol._ESP32.Open();
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException("Failed to open the serial port.", ex);
        }
    }

    public void ClosePort()
    {
        _protocol._ESP32.Close();
    }
}
