/*
 * Adapts a typed generic configuration service to the non-generic provider interface, so consumers
 * need no knowledge of the sensor type. Each getter forwards to the matching call on the wrapped
 * service and turns any exception into null. Callers must therefore treat null as "configuration
 * unavailable", not as an error.
 */
using System;
using System.Collections.Generic;
using Bratalia.Demo.Core.Services.Configuration;

namespace Bratalia.Demo.Core.Products.Base
{
    // generic configuration that can decouple the SensorInitializationBase.cs from the SensorConfigService.cs
    public class InitializationConfigProvider<TConfiguration> : IInitializationConfigProvider 
    where TConfiguration : class
    {
        private readonly IGenericConfigurationService<TConfiguration> _configurationService;

        public InitializationConfigProvider(IGenericConfigurationService<TConfiguration> configurationService)
        {
            // Failing fast here matters: without this check, a missing service would only show up
            // later as every getter quietly returning null.
            _configurationService = configurationService ?? throw new ArgumentNullException(nameof(configurationService));
        }

        public Dictionary<string, object> GetConfigurationCopy()
        {
            try
            {
                return _configurationService.GetConfigurationCopy();
            }            
            catch (Exception)
            {
                // A null result here is what SensorInitializationBase.InitializeAsync replaces
                // with an empty dictionary, so a broken configuration service leads to default
                // settings rather than a failure.
                return null;
            }
        }

        public Dictionary<string, object> GetBusinessConfiguration()
        {
            try
            {
                return _configurationService.GetBusinessConfiguration();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public Dictionary<string, object> GetHardwareConfiguration()
        {
            try
            {
                return _configurationService.GetHardwareConfiguration();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public Dictionary<string, string> GetBusinessConfigurationAsString()
        {
            try
            {
                return _configurationService.GetBusinessConfigurationAsString();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
