/*
 * Adapts FT260_Library to IUsbLibrary by passing each I2C read and write straight through, so the
 * bytes and the write status come back from the library unchanged.
 */
using Bratalia.Demo.Core.Usb.Abstractions;

namespace Bratalia.Demo.Core.Usb.FT260;

public class FT260_Protocol(FT260_Library lib) : IUsbLibrary
{
    private readonly FT260_Library _lib = lib ?? throw new ArgumentNullException(nameof(lib));

    public byte[] ReadI2C_Bus(byte deviceAddress, byte register, int numBytesToRead)
    {
        return _lib.ReadI2C_Bus(deviceAddress, register, numBytesToRead);
    }

    public int WriteI2C_Bus(byte deviceAddress, byte register, byte[] writeData)
    {
        return _lib.WriteI2C_Bus(deviceAddress, register, writeData);
    }
}
