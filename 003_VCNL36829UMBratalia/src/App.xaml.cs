using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Extensions.DependencyInjection;
using VCNL36829UM.Shell.Window;
using Bratalia.Demo.Core.Usb.FT260;
using Bratalia.Demo.UI;

namespace VCNL36829UM_Bratalia;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : System.Windows.Application
{
    private IServiceProvider? _serviceProvider;

    /// <summary>
    /// Gets the service provider for dependency injection.
    /// </summary>
    public IServiceProvider? Services => _serviceProvider;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // Configure dependency injection
        var services = new ServiceCollection();
        services.RegisterServices();
        _serviceProvider = services.BuildServiceProvider();

        // Initialize theme service
        ThemeService.Initialize();

        // Initialize FT260 manager connection
        var ft260Manager = _serviceProvider.GetRequiredService<FT260Manager>();
        // Fire-and-forget so the window opens without waiting for the bridge; any exception from
        // StartAsync is never observed here.
        _ = Task.Run(async () => await ft260Manager.StartAsync());

        // Create main window using DI container
        var mainWindow = _serviceProvider.GetRequiredService<DemoWindow>();
        // The view model is resolved separately and attached here, so DemoWindow itself does not
        // need it injected to bind.
        mainWindow.DataContext = _serviceProvider.GetRequiredService<DemoWindow_ViewModel>();
        mainWindow.Show();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Any failure while disposing is swallowed so shutdown is never blocked; base.OnExit
        // always runs last.
        try
        {
            // Dispose singleton services
            _serviceProvider?.GetService<Bratalia.Demo.Core.Services.SensorControlService>()?.Dispose();
            // Sensor service is disposed before the bridge manager, so it can still release its
            // use of the bridge while the connection is open.
            _serviceProvider?.GetService<FT260Manager>()?.Dispose();

            // Dispose service provider
            if (_serviceProvider is IDisposable disposableProvider)
                disposableProvider.Dispose();
        }
        catch (Exception)
        {
            // allow exit
        }
        finally
        {
            base.OnExit(e);
        }
    }
}
