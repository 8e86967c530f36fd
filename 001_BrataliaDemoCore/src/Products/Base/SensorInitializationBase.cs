/*
 * Shared initialization flow for sensors. InitializeAsync fetches a configuration copy from the
 * provider and substitutes an empty dictionary when none is available. It then hands the
 * dictionary to the derived class's InitializeWithConfiguration. Derived classes read single
 * settings through GetConfigValue, which returns the supplied default whenever a key is missing or
 * cannot be converted. Any failure during initialization is logged and then rethrown.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Bratalia.Demo.Core.Services.Configuration;

namespace Bratalia.Demo.Core.Products.Base
{
    public abstract class SensorInitializationBase 
    {
        private readonly IInitializationConfigProvider _configProvider;
        private readonly ILogger _logger;
        protected SensorInitializationBase(IInitializationConfigProvider configProvider, ILogger logger = null)
        {
            _configProvider = configProvider;
            // NullLogger lets every logging call below run without null checks when no logger is
            // injected.
            _logger = logger ?? NullLogger.Instance;
        }

        public virtual async Task InitializeAsync()
        {
            try
            {
                // Get current configuration
                var config = _configProvider?.GetConfigurationCopy();
                // A null provider, a provider failure that surfaced as null, and an empty map all
                // end here. Derived classes then get defaults for every key from GetConfigValue.
                if (config == null || config.Count == 0)
                {
                    _logger.LogWarning("Device has not been configured or configuration is empty. Using default settings for initialization.");
                    config = new Dictionary<string, object>();
                }

                // let derived classes perform their specific initialization
                await InitializeWithConfiguration(config);
                
                _logger.LogInformation("Device initialized successfully.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to initialize device.");
                // A bare throw keeps the original stack trace, so callers still see the failure
                // after it has been logged.
                throw;
            }
        }

        /// <summary>
        /// Initialize with specific configuration values
        /// </summary>
        public abstract Task InitializeWithConfiguration(Dictionary<string, object> config);
        
        /// <summary>
        /// Helper method to get configuration value with fallback to default
        /// </summary>
        protected T GetConfigValue<T>(Dictionary<string, object> config, string key, T defaultValue)
        {
            try
            {
                // A missing key or a stored null both yield the default value.
                if (config == null || !config.TryGetValue(key, out var value) || value == null)
                {
                    return defaultValue;
                }

                // A value already of type T is returned as is, with no conversion.
                if (value is T typedValue)
                    return typedValue;
                
                // Handle enum conversions with null safety
                var targetType = typeof(T);
                if (targetType.IsEnum)
                {
                    // Strings are matched to enum member names without regard to case; for
                    // example, "low" resolves to a member named Low if T has one.
                    if (value is string sVal && Enum.TryParse(targetType, sVal, ignoreCase: true, out var enumVal))
                    {
                        return (T)enumVal;
                    }

                    // Numeric values go through Int64 and Enum.ToObject, which does not check that
                    // the number is a defined member; a boxed byte 3 becomes enum value 3 even if
                    // no member has that value.
                    var intVal = Convert.ToInt64(value);
                    return (T)Enum.ToObject(targetType, intVal);
                }

                // Handle other convertible types from enum
                if (value is Enum enumValue)
                {
                    // An enum stored for a non-enum target is turned into its number first; for
                    // example, an enum value 2 read as int gives 2.
                    return (T)Convert.ChangeType(Convert.ToInt64(enumValue), targetType);
                }
                else
                {
                    // Ordinary conversions go through Convert.ChangeType; for example, a double
                    // 100.0 read as ushort gives 100.
                    return (T)Convert.ChangeType(value, targetType);
                }
            }
            catch
            {
                // Any failed conversion, such as "abc" read as int or 70000 read as ushort,
                // returns the default instead of throwing.
                return defaultValue;
            }
        }
    }
}
