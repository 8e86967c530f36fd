using System.Collections.Generic;

namespace Bratalia.Demo.Core.Services.Configuration
{
    // Interface to decouple SensorInitializationBase from sensor-specific config services
    public interface IInitializationConfigProvider
    {
        // provide configuration for initialization
        public Dictionary<string, object> GetConfigurationCopy();
        public Dictionary<string, string> GetBusinessConfigurationAsString();
        public Dictionary<string, object> GetHardwareConfiguration();
        public Dictionary<string, object> GetBusinessConfiguration();
    }
}
