/*
 * Contract for a sensor device: async setup, switching the bus address, a proximity trigger, and
 * reads that each return a raw 16-bit value. Callers dispose it when done.
 */
using System;
using System.Threading.Tasks;

namespace Bratalia.Demo.Core.Products.Abstractions
{
    public interface ISensorDevice : IDisposable
    {
        string DeviceName { get; }
		Task InitializeAsync();
        void SwitchSlaveAddress(byte slaveAddress);
        void ProximityTrigger();
    
        ushort ReadProximityData();
        ushort ReadAmbientData();
        ushort ReadTemperatureData();
        ushort ReadRGBData();
        ushort ReadInterruptFlag();
    }
}
