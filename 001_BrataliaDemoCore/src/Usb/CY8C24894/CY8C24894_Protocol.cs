using UsbLibrary;
using Bratalia.Demo.Core.Usb.Abstractions;

namespace Bratalia.Demo.Core.Usb.CY8C24894;

/// <summary>
/// HID-bridge protocol whose read and write return fixed values without touching the port.
/// </summary>
public class CY8C24894_Protocol : IUsbLibrary
{
    private readonly UsbHidPort _usbHID;
    /// <summary> I2CRead : BusNumber-1,Device-2, OnlySend-0,cmd-3, numBytesToRead,slaveSlave_Address, registerAddressl,Packe</summary>
    readonly byte USBI2C_CMD_READ2 = 0x03;
    /// <summary>I2CWrite: BusNumber-1,Device-2, OnlySend-0,cmd-4, numBytesToWrite,Not used 0 (always 0),slaveSlave_Address, registerAddresstat, Data (max 20bytes)</summary>
    readonly byte USBI2C_CMD_WRITE2 = 0x04; //WRITE (Master+slave)
    /// <summary>I2CWrite3: BusNumber-1,Device-2, OnlySend-0,cmd-22, numBytesToWrite,Not used 0 (always 0),slaveSlave_Address, registerAddresstat, Data (max 15bytes)</summary>
    readonly byte USBI2C_CMD_WRITE3 = 0x16;
    /// <summary>I2CInputCheck: BusNumber-1,Device-2, OnlySend-0,cmd-66</summary>
    readonly byte USBI2C_CMD_IN_CHECK = 0x42;

    public CY8C24894_Protocol(UsbHidPort usbHID)
    {
        _usbHID = usbHID ?? throw new ArgumentNullException(nameof(usbHID));
    }

    /// <summary>
    /// Always returns the two bytes 0x01, 0x01, whatever count was asked for.
    /// </summary>
    public byte[] ReadI2C_Bus(byte deviceAddress, byte register, int numBytesToRead)
    {
        return new byte[]
        {
            0x01,
            0x01,
        };
    }

    public int WriteI2C_Bus(byte deviceAddress, byte register, byte[] writeData)
    {
        return 0x01;
    }
}
