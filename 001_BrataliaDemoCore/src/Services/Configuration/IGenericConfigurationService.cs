using System;
using System.Collections.Generic;

namespace Bratalia.Demo.Core.Services.Configuration
{
    /// <summary>
    /// Generic base interface for all sensor configuration services
    /// </summary>
    /// <typeparam name="TSensor">
    /// Specific sensor configuration type
    /// </typeparam>
    public interface IGenericConfigurationService<TSensor> where TSensor : class
    {
        /// <summary>
        /// Current configuration cache
        /// </summary>
        IReadOnlyDictionary<string, object> CurrentConfiguration { get; }
        
        /// <summary>
        /// Configuration changed events
        /// </summary>
        event EventHandler<ConfigurationChangedEventArgs>? ConfigurationChanged;
        
        /// <summary>
        /// Update configuration property with automatic type conversion
        /// </summary>
        void UpdateConfiguration(string propertyName, object? value);
        
        /// <summary>
        /// Get typed configuration value
        /// </summary>
        T GetConfiguration<T>(string propertyName);
        
        /// <summary>
        /// Check if configuration property exists
        /// </summary>
        bool HasConfiguration(string propertyName);
        
        /// <summary>
        /// Reset configuration to defaults
        /// </summary>
        void ResetToDefaults();
        
        /// <summary>
        /// Get cached configuration copy
        /// </summary>
        Dictionary<string, object> GetConfigurationCopy();
        
        /// <summary>
        /// Get business configuration (excludes device-specific keys)
        /// </summary>
        Dictionary<string, object> GetBusinessConfiguration();
        
        /// <summary>
        /// Get business configuration with values as strings
        /// </summary>
        Dictionary<string, string> GetBusinessConfigurationAsString();

        /// <summary>
        /// Get hardware configuration (only device-specific keys)
        /// </summary>
        Dictionary<string, object> GetHardwareConfiguration();
        
        /// <summary>
        /// Register property handler for specific property updates
        /// </summary>
        void RegisterPropertyHandler(string propertyName, Action<object?> handler);
        
        /// <summary>
        /// Unregister property handler
        /// </summary>
        void UnregisterPropertyHandler(string propertyName);
    }
}
