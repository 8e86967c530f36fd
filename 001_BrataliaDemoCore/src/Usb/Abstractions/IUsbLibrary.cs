namespace Bratalia.Demo.Core.Usb.Abstractions
{
    /// <summary>
    /// Transport for the I2C bridge; all sensor register access goes through these two calls.
    /// </summary>
    public interface IUsbLibrary
	{
        /// <summary>
        /// Read I2C bus
        /// </summary>
        byte[] ReadI2C_Bus(byte deviceAddress, byte register, int numBytesToRead);

        /// <summary>
        /// Write I2C bus
        /// </summary>
        int WriteI2C_Bus(byte deviceAddress, byte register, byte[] writeData);
    }
}
