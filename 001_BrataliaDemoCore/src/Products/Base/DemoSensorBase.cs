/*
 * Base for sensor classes that read and write device registers through an injected IUsbLibrary at
 * the settable SlaveAddress, with each helper's bus calls held under one lock.
 */
using System;
using Bratalia.Demo.Core.Usb.Abstractions;

namespace Bratalia.Demo.Core.Products.Base
{
    public abstract class DemoSensorBase 
    {
        protected readonly IUsbLibrary _usbLibrary;
        public byte SlaveAddress { get; set; }
        
        protected DemoSensorBase(IUsbLibrary usblibrary)
        {
            // A null library throws here, so _usbLibrary is never null later.
            _usbLibrary = usblibrary ?? throw new ArgumentNullException(nameof(usblibrary));
        }

        /// <summary>
        /// Static, so every instance shares it, and sensors at different slave addresses still take
        /// turns on the bus.
        /// </summary>
        private static readonly object _i2cLock = new object();

        protected byte[] ReadRegister(byte register,int numBytesToRead)
        {
            lock (_i2cLock)
            return _usbLibrary.ReadI2C_Bus(SlaveAddress, register, numBytesToRead);
        }

        protected void WriteRegister16(byte register, byte lowByte, byte highByte)
        {
            lock (_i2cLock)
            {
                _usbLibrary.ReadI2C_Bus(SlaveAddress, register, 2);
                // lowByte goes out first, then highByte, as one two-byte payload.
                _usbLibrary.WriteI2C_Bus(SlaveAddress, register, [lowByte,highByte]);
            }
        }

        protected void WriteRegister8(byte register, byte value)
        {
            lock (_i2cLock)
            {
                byte currentValue = _usbLibrary.ReadI2C_Bus(SlaveAddress, register, 1)[0];
                _usbLibrary.WriteI2C_Bus(SlaveAddress, register, [value]);
            }
        }

        public virtual void Dispose()
        {
            
        }

        


    }
}
