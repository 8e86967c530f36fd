/*
 * Exposes a proximity sensor as an ISensorDevice by delegating to an injected ProxSensor and
 * Initialization. Initialization errors are logged and rethrown, while trigger and read errors are
 * logged and swallowed, with reads then returning 0. The ambient, temperature and RGB reads return
 * 0 without touching the sensor.
 */
using System;
using System.Threading.Tasks;
using VCNL36829UM.Proximity;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Bratalia.Demo.Core.Products.Abstractions;

namespace VCNL36829UM
{
    public class VCNL36829UMDevice : ISensorDevice
    {
        private readonly ProxSensor _prox;
        private readonly Initialization _initialization;
        private readonly ILogger<VCNL36829UMDevice> _logger;

        public string DeviceName { get; private set; } = "VCNL36829UM";

        /// <summary>
        /// prox and initialization are required, but a missing logger falls back to NullLogger, so
        /// logging calls never need a null check.
        /// </summary>
        public VCNL36829UMDevice(ProxSensor prox, Initialization initialization, ILogger<VCNL36829UMDevice>? logger = null)
        {
            _prox = prox ?? throw new ArgumentNullException(nameof(prox));
            _initialization = initialization ?? throw new ArgumentNullException(nameof(initialization));
            _logger = logger ?? NullLogger<VCNL36829UMDevice>.Instance;
        }

        /// <summary>
        /// Sets the address on the shared ProxSensor. RegisterTable.SLAVE_ADDRESS_STATE lists 0x60
        /// and 0x51 as the two sensors' addresses, but nothing here restricts the value.
        /// </summary>
        public void SwitchSlaveAddress(byte slaveAddress)
        {
            _prox.SlaveAddress = slaveAddress;
        }

        public async Task InitializeAsync()
        {
            try
            {
                await _initialization.InitializeAsync();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to initialize device.");
                // Rethrown so callers learn that initialization failed; unlike the trigger and
                // read methods, this one does not swallow the error.
                throw;
            }
        }

        public void ProximityTrigger()
        {
            try
            {
                _prox.SET_PS_TRIG();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to trigger proximity measurement");
            }
        }

        public ushort ReadProximityData()
        {
            try
            {
                return _prox.GET_PS_DATA();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to read proximity data");
                // A 0 returned on failure cannot be told apart from a genuine zero reading; only
                // the log shows the error.
                return 0;
            }
        }

        public ushort ReadInterruptFlag()
        {
            try
            {
                return _prox.GET_INT_FLAG();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to read interrupt flag");
                return 0;
            }
        }

        public ushort ReadAmbientData()
        {
            try
            {
                return 0;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to read ALS data");
                return 0;
            }
        }

        public ushort ReadTemperatureData()
        {
            try
            {
                return 0;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to read Temperature data");
                return 0;
            }
        }

        public ushort ReadRGBData()
        {
            try
            {
                return 0;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to read RGB data");
                return 0;
            }
        }

        public void Dispose()
        {
            // Nothing is released here, so the injected sensor and initialization objects stay
            // with whoever supplied them.
            GC.SuppressFinalize(this);
        }
    }
}
