namespace Bratalia.Demo.Core.Usb.ESP32
{
    /// <summary>
    /// Line ending types for I2C device communication
    /// </summary>
    public enum LineEnding
    {
        /// <summary>Carriage Return (\r)</summary>
        CarriageReturn = 0,
        
        /// <summary>Line Feed (\n)</summary>
        LineFeed = 1,
        
        /// <summary>Tab character (\t)</summary>
        Tab = 2,
        
        /// <summary>Unknown line ending</summary>
        Unknown = 3
    }
}
