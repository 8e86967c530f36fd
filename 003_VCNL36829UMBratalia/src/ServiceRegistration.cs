/*
 * Builds the dependency-injection setup for the demo application. An extension method on
 * IServiceCollection fills the collection with FT260 USB services, shared application services,
 * view models, the window and the product registration, then returns the same collection.
 * RegisterFT260Services logs its progress through a short-lived logger factory of its own, because
 * the container's logging is only registered here, not yet built. Every registration is a
 * singleton. Apart from the messenger instance, each object is created on first request and then
 * shared for the life of the provider.
 */
using System;
using System.IO;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using VCNL36829UM.Shell.Window;
using Bratalia.Demo.Core.Navigation;
using Bratalia.Demo.Core.Services;
using Bratalia.Demo.Core.Usb.Abstractions;
using Bratalia.Demo.Core.Usb.FT260;
using Bratalia.Demo.UI.Charting;
using Bratalia.Demo.UI.DataExport;

namespace VCNL36829UM_Bratalia;

/// <summary>
/// Service registration for dependency injection.
/// </summary>
public static class ServiceRegistration
{
    /// <summary>
    /// Configures and registers services for dependency injection.
    /// </summary>
    /// <param name="services">The service collection to configure.</param>
    /// <returns>The configured service collection.</returns>
    public static IServiceCollection RegisterServices(this IServiceCollection services)
    {
        // Register core FT260 services
        RegisterFT260Services(services);

        // Register common services
        RegisterCommonServices(services);

        // Register product registration
        services.AddSingleton<VCNL36829UM.ProductRegistration>();

        // Register the product with the core registry
        services.RegisterProduct<VCNL36829UM.ProductRegistration>();

        // Returning the same collection lets the call be chained with further registrations.
        return services;
    }

    private static void RegisterFT260Services(IServiceCollection services)
    {
        // Configure logging for FT260 services
        using var loggerFactory = LoggerFactory.Create(builder =>
        {
            // This factory exists only for this method's own log lines. The using declaration
            // disposes it when the method returns, and it is separate from the logging the
            // container receives below.
            builder
                .AddDebug()
                .SetMinimumLevel(LogLevel.Information);
        });

        var logger = loggerFactory.CreateLogger("FT260ServiceRegistration");

        logger.LogInformation("=== Starting FT260 services registration ===");

        // Add logging services to the DI container
        services.AddLogging(builder =>
        {
            builder
                .AddDebug()
                .SetMinimumLevel(LogLevel.Information);
        });

        logger.LogInformation("Logging services configured successfully.");

        // Register FT260Manager as singleton
        logger.LogInformation("Registering FT260Manager...");
        // FT260Manager is registered by its concrete type, and the first FT260_Library factory
        // below resolves it.
        services.AddSingleton<FT260Manager>();
        logger.LogInformation("FT260Manager registered successfully.");

        // Register FT260_Library instance
        logger.LogInformation("Registering FT260_Library factory...");
        // Hands out the library owned by FT260Manager. When the manager exposes null, the factory
        // throws InvalidOperationException, so resolving this registration fails instead of
        // yielding null. The catch logs the error and rethrows it, keeping the original stack.
        services.AddSingleton<FT260_Library>(provider =>
        {
            // The logger is fetched with GetService, so every log call uses the null-conditional
            // operator in case no logger is available.
            var libraryLogger = provider.GetService<ILogger<FT260_Library>>();
            libraryLogger?.LogInformation("Starting FT260_Library factory creation...");

            try
            {
                var ft260Manager = provider.GetRequiredService<FT260Manager>();
                libraryLogger?.LogInformation("FT260Manager retrieved successfully.");

                var library = ft260Manager.FT260Library;
                if (library != null)
                {
                    libraryLogger?.LogInformation("FT260_Library instance retrieved successfully from FT260Manager.");
                    return library;
                }

                libraryLogger?.LogWarning("FT260_Library instance is null from FT260Manager - device may not be connected.");
                throw new InvalidOperationException("FT260_Library instance is null. Device may not be connected or initialization failed.");
            }
            catch (Exception ex)
            {
                libraryLogger?.LogError(ex, "Error creating FT260_Library: {ErrorMessage}", ex.Message);
                throw;
            }
        });
        logger.LogInformation("FT260_Library factory registration completed.");

        // Register USB version of FT260_Library implementing IUsbLibrary
        logger.LogInformation("Registering USB Protocol version of FT260_Library...");
        // This is a second singleton for the same type. With
        // Microsoft.Extensions.DependencyInjection the last registration wins for single-service
        // resolution, so GetRequiredService<FT260_Library> returns this directly constructed
        // instance. The manager-backed one above is reachable only through GetServices.
        services.AddSingleton<FT260_Library>(provider =>
        {
            var libraryLogger = provider.GetService<ILogger<FT260_Library>>();
            libraryLogger?.LogInformation("Creating USB Protocol FT260_Library instance...");

            var library = new FT260_Library();
            libraryLogger?.LogInformation("USB Protocol FT260_Library instance created successfully.");
            return library;
        });
        logger.LogInformation("USB Protocol FT260_Library registration completed.");

        // Register IUsbLibrary interface with FT260_Protocol implementation
        logger.LogInformation("Registering IUsbLibrary interface with FT260_Protocol implementation...");
        // IUsbLibrary is an FT260_Protocol wrapping whichever FT260_Library single resolution
        // yields, which, given the previous registration, is the directly constructed instance.
        services.AddSingleton<IUsbLibrary>(provider =>
        {
            var protocolLogger = provider.GetService<ILogger<FT260_Protocol>>();
            protocolLogger?.LogInformation("Creating FT260_Protocol instance...");

            protocolLogger?.LogInformation("Retrieving USB Protocol FT260_Library dependency...");
            var library = provider.GetRequiredService<FT260_Library>();
            protocolLogger?.LogInformation("USB Protocol FT260_Library dependency retrieved successfully.");

            var protocol = new FT260_Protocol(library);
            protocolLogger?.LogInformation("FT260_Protocol instance created successfully.");
            return protocol;
        });
        logger.LogInformation("IUsbLibrary interface registration completed.");

        logger.LogInformation("=== FT260 services registration completed successfully ===");

    }

    /// <summary>
    /// Each of these is a singleton, so the window and its view model live as long as the provider;
    /// App disposes SensorControlService and FT260Manager explicitly on exit. The messenger is
    /// registered as the shared WeakReferenceMessenger.Default instance, so code resolving
    /// IMessenger and code using Default directly exchange messages through the same object.
    /// </summary>
    private static void RegisterCommonServices(IServiceCollection services)
    {
        // Core Services
        services.AddSingleton<SensorControlService>();

        // Export Service
        services.AddSingleton<IDataExportService, DataExportService>();

        // Navigation Service
        services.AddSingleton<INavigationService, NavigationService>();

        // View Models
        services.AddSingleton<DemoWindow_ViewModel>();
        services.AddSingleton<ChartViewModel>();

        // Windows
        services.AddSingleton<DemoWindow>();

        // Messaging
        services.AddSingleton<CommunityToolkit.Mvvm.Messaging.IMessenger>(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default);

    }
}
