/*
 * Adds this product's services to the dependency injection container: device access, RegisterTable
 * configuration, the proximity sensor, startup initialization, view models, views and chart
 * settings. Every registration is a singleton, so each type resolves to one shared instance per
 * container. For example, the ProxSensor built by the factory is the same object Initialization
 * receives and writes to.
 */
using Microsoft.Extensions.DependencyInjection;
using Bratalia.Demo.Core.Products.Abstractions;
using Bratalia.Demo.Core.Services.Configuration;
using VCNL36829UM.Proximity;
using VCNL36829UM.Proximity.Basic;
using VCNL36829UM.Proximity.Cancellation;
using VCNL36829UM.Proximity.Detector;
using VCNL36829UM.Proximity.Emitter;
using VCNL36829UM.Proximity.Interrupt;
using VCNL36829UM.Proximity.MeasurementRate;
using VCNL36829UM.Proximity.Sunlight;
using VCNL36829UM.Proximity.TabControl;
using VCNL36829UM.Proximity.SlaveAddress;
using VCNL36829UM.Shell.DashBoard;
namespace VCNL36829UM
{
    /// <summary>
    /// VCNL36829UM:
    /// VCNL36829UM 封包註冊
    /// </summary>
    public class ProductRegistration : IProductRegistration
    {
        public void RegisterProductServices(IServiceCollection services)
        {
            // Each helper registers distinct types, so the call order does not change what gets
            // resolved.
            RegisterDeviceServices(services);
            RegisterViewModels(services);
            RegisterViews(services);
            RegisterChartServices(services);
        }

        private void RegisterDeviceServices(IServiceCollection services)
        {
            // Register hardware communication module - Using Abstraction interface
            services.AddSingleton<ISensorDevice, VCNL36829UMDevice>();

            // Register generic configuration service - Using the specific configuration type
            services.AddSingleton<IGenericConfigurationService<RegisterTable>, GenericConfigurationService<RegisterTable>>();

            // Register configuration delegate - Using the specific configuration type
            services.AddSingleton<ConfigurationUpdateDelegate<RegisterTable>>();

            // Register initialization configuration provider - Using the specific configuration type
            services.AddSingleton<IInitializationConfigProvider, InitializationConfigProvider>();

            // Register proximity sensor - Using factory method to pass dependencies
            services.AddSingleton<ProxSensor>(provider =>
            {
                // A factory is used because the constructor also needs the first sensor's address,
                // which the container cannot supply by itself.
                var usbLibrary = provider.GetRequiredService<Bratalia.Demo.Core.Usb.Abstractions.IUsbLibrary>();
                // This is the singleton registered above, so the sensor and
                // InitializationConfigProvider share one configuration instance.
                var configService = provider.GetRequiredService<IGenericConfigurationService<RegisterTable>>();
                // The address is always the SLAVE_ADDRESS_0X60 state cast to byte; the factory
                // offers no way to choose another at registration time.
                return new ProxSensor(usbLibrary, configService, (byte)RegisterTable.SLAVE_ADDRESS_STATE.SLAVE_ADDRESS_0X60);
            });

            // Register Initialization
            services.AddSingleton<Initialization>();
        }

        /// <summary>
        /// As singletons, each view model keeps its state for the container's lifetime instead of
        /// being rebuilt on each request.
        /// </summary>
        private void RegisterViewModels(IServiceCollection services)
        {
            services.AddSingleton<ProximityTab_ViewModel>();
            services.AddSingleton<DashBoard_ViewModel>();
            services.AddSingleton<SlaveAddress_ViewModel>();
            services.AddSingleton<Basic_ViewModel>();
            services.AddSingleton<Detector_ViewModel>();
            services.AddSingleton<Emitter_ViewModel>();
            services.AddSingleton<Interrupt_ViewModel>();
            services.AddSingleton<MeasurementRate_ViewModel>();
            services.AddSingleton<Sunlight_ViewModel>();
            services.AddSingleton<Cancellation_ViewModel>();
        }

        private void RegisterViews(IServiceCollection services)
        {
            // Views are also created once and reused, in step with their singleton view models.
            services.AddSingleton<ProximityTab_View>();
            services.AddSingleton<DashBoard_View>();
            services.AddSingleton<SlaveAddress_View>();
            services.AddSingleton<Basic_View>();
            services.AddSingleton<Emitter_View>();
            services.AddSingleton<Detector_View>();
            services.AddSingleton<MeasurementRate_View>();
            services.AddSingleton<Cancellation_View>();
            services.AddSingleton<Sunlight_View>();
            services.AddSingleton<Interrupt_View>();
        }

        // Configure chart services
        private void RegisterChartServices(IServiceCollection services)
        {
            // Consumers asking for IChartConfiguration get this product's chart settings; if
            // another registration for the interface is added later, a single-service resolve
            // returns the last one.
            services.AddSingleton<Bratalia.Demo.UI.Charting.IChartConfiguration, ChartProvider.VCNL36829UMChartConfiguration>();
        }
    }
}
