using System;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Bratalia.Demo.Core.Messages;

namespace Bratalia.Demo.Core.Usb.FT260
{
    /// <summary>
    /// Main manager class for FT260 hardware abstraction in MVC architecture
    /// Provides device detection, initialization, and connection state management
    /// Continuously monitors for device presence and broadcasts connection changes accordingly
    /// </summary>
    public class FT260Manager : IDisposable
    {
        #region Private Fields

        private readonly ILogger<FT260Manager> _logger;
        private readonly IMessenger _messenger;
        private ManagementEventWatcher _arrivalWatcher;
        private ManagementEventWatcher _removalWatcher;
        private bool _monitoringStarted = false;
        private FT260_Library _ft260Library;
        private IntPtr _ft260Handler;
        private bool _isInitialized;
        private bool _disposed;
        private bool _isInitializing;

        // USB device identifiers
        private const string VendorId = "VID_0403";
        private const string ProductId = "PID_6030";

        // Null until the first update, so the first state, connected or not, is always sent.
        private bool? LastConnectionStatus;

        private readonly SemaphoreSlim _initializationSemaphore = new SemaphoreSlim(1, 1);
        #endregion

        #region Properties

        /// <summary>
        /// Gets whether FT260 hardware is initialized and ready
        /// </summary>
        public bool IsInitialized => _isInitialized;

        /// <summary>
        /// Gets the underlying FT260 library instance
        /// </summary>
        public FT260_Library FT260Library => _ft260Library;

        /// <summary>
        /// Static property to check if FT260 is currently detected
        /// </summary>
        public static bool IsFT260Detected { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of FT260Manager
        /// </summary>
        /// <param name="logger">Logger instance (optional)</param>
        /// <param name="messenger">Messenger instance for broadcasting events (optional)</param>
        public FT260Manager(
            ILogger<FT260Manager> logger = null,
            IMessenger messenger = null)
        {
            _logger = logger ?? NullLogger<FT260Manager>.Instance;
            _messenger = messenger ?? WeakReferenceMessenger.Default;

            _logger.LogInformation("FT260Manager created");
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Starts the FT260Manager and begins monitoring for device connections
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        public async Task<bool> StartAsync()
        {
            _logger.LogInformation("=== Starting FT260Manager ===");

            try
            {

                // Setup device monitoring
                StartDeviceMonitoring();

                // Initialize hardware
                bool hardwareInitialized = await InitializeHardwareAsync(isInitialDetection: true);

                // When start-up finds no adapter, the UI is told so.
                if (!hardwareInitialized)
                {
                    _logger.LogInformation("Initial FT260 detection failed, notifying UI of disconnected state");
                    UpdateDeviceState(isConnected: false, isConnecting: false);
                }

                _logger.LogInformation("FT260Manager started successfully. Initial hardware state: {IsInitialized}", hardwareInitialized);
                // This returns true even when no hardware was found. False only means the
                // monitoring or start-up code threw.
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to start FT260Manager: {Message}", ex.Message);
                return false;
            }
        }

        #endregion

        #region Device Monitoring


        /// <summary>
        /// Starts monitoring for FT260 device arrival and removal events
        /// </summary>
        private void StartDeviceMonitoring()
        {
            // Calling this twice would attach a second pair of watchers; the flag is only set
            // after both have started.
            if (_monitoringStarted) return;

            try
            {
                _logger.LogInformation("Starting FT260 device monitoring...");

                var scope = new ManagementScope("\\\\.\\root\\CIMV2");
                scope.Connect();

                var deviceFilter = $"PNPDeviceID LIKE '%{VendorId}&{ProductId}%'";
                // WITHIN 2 makes WMI poll every two seconds, so plug and unplug events can arrive
                // up to about two seconds late.
                var queryArrival = "SELECT * FROM __InstanceCreationEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_PnPEntity' AND TargetInstance." + deviceFilter;

                var queryRemoval = "SELECT * FROM __InstanceDeletionEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_PnPEntity' AND TargetInstance." + deviceFilter;

                _arrivalWatcher = new ManagementEventWatcher(scope, new WqlEventQuery(queryArrival));
                _removalWatcher = new ManagementEventWatcher(scope, new WqlEventQuery(queryRemoval));

                _arrivalWatcher.EventArrived += OnDeviceArrival;
                _removalWatcher.EventArrived += OnDeviceRemoval;

                _arrivalWatcher.Start();
                _removalWatcher.Start();

                _monitoringStarted = true;
                _logger.LogInformation("FT260 device monitoring started successfully");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to start FT260 device monitoring: {Message}", ex.Message);
            }
        }

        /// <summary>
        /// Event handler for FT260 device arrival
        /// </summary>
        private async void OnDeviceArrival(object sender, EventArrivedEventArgs e)
        {
            _logger.LogInformation("FT260 device arrival detected");
            await HandleDeviceConnectionAsync(true);
        }

        /// <summary>
        /// Event handler for FT260 device removal
        /// </summary>
        private async void OnDeviceRemoval(object sender, EventArrivedEventArgs e)
        {
            _logger.LogInformation("FT260 device removal detected");
            await HandleDeviceConnectionAsync(false);
        }

        /// <summary>
        /// Handles device connection/disconnection events
        /// </summary>
        private async Task HandleDeviceConnectionAsync(bool isConnected)
        {
            // A watcher event can still be queued after Dispose, so it is ignored here to avoid
            // touching the disposed semaphore.
            if (_disposed) return;

            try
            {
                if (isConnected)
                {
                    _logger.LogInformation("Handling device connection...");
                    UpdateDeviceState(false, isConnecting: true);

                    // Give USB subsystem time to enumerate
                    await Task.Delay(500);

                    bool initSuccess = await InitializeHardwareAsync();
                    UpdateDeviceState(isConnected: initSuccess, isConnecting: false);
                }
                else
                {
                    _logger.LogInformation("Handling device disconnection...");

                    // Cleanup takes the semaphore with no timeout, so a removal waits for any
                    // running initialization to finish before the handle is released.
                    await CleanupHardwareAsync();
                    UpdateDeviceState(isConnected: false, isConnecting: false);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error handling device connection change: {Message}", ex.Message);
                UpdateDeviceState(false, isConnecting: false);
            }
        }
        #endregion

        #region Hardware Management

        /// <summary>
        /// Initializes the FT260 hardware with retry logic
        /// </summary>
        private async Task<bool> InitializeHardwareAsync(bool isInitialDetection = false)
        {
            // Use semaphore to prevent concurrent initialization (with timeout to prevent hanging)
            if (!await _initializationSemaphore.WaitAsync(TimeSpan.FromSeconds(1)))
            {
                _logger.LogWarning("InitializeHardwareAsync: Could not acquire semaphore, another initialization is in progress");
                return _isInitialized;
            }

            try
            {
                // Double-check initialization state inside the lock
                if (_isInitialized)
                {
                    _logger.LogInformation("FT260 is already initialized");
                    return true;
                }

                // Under the semaphore this flag is never true here, because finally resets it
                // before the release; it is only a second guard.
                if (_isInitializing)
                {
                    _logger.LogInformation("FT260 initialization is already in progress");
                    return false;
                }

                // Mark as initializing to prevent concurrent attempts
                _isInitializing = true;
                _logger.LogInformation("Starting FT260 hardware initialization{InitType}...",
                    isInitialDetection ? " (initial detection)" : " (device reconnection)");

                // For initial detection, don't retry if no device found - just return false
                int maxRetries = isInitialDetection ? 1 : 3;
                var attempt = 1;

                while (attempt <= maxRetries)
                {
                    try
                    {
                        _logger.LogInformation("FT260 initialization attempt {Attempt}/{MaxRetries}", attempt, maxRetries);

                        // Wait before retry (except first attempt)
                        if (attempt > 1)
                        {
                            _logger.LogInformation("Waiting {Delay}ms for USB device enumeration...", 500 * attempt);
                            await Task.Delay(500 * attempt);
                        }

                        // Create FT260 library instance
                        _ft260Library = new FT260_Library();
                        _logger.LogInformation("FT260_Library instance created");

                        // Initialize FT260 device
                        _ft260Handler = (IntPtr)_ft260Library.Init_SensorBratalia();
                        _logger.LogInformation("Init_SensorBratalia called, handler: {Handler}", _ft260Handler);

                        // Check initialization status
                        if (_ft260Library.Status != FT260_Library.FT260_STATUS.FT260_OK)
                        {
                            throw new InvalidOperationException($"FT260 initialization failed with status: {_ft260Library.Status}");
                        }
                        FT260_DatabaseManager.AddFT260Handler(new FT260_Database()
                        {
                            FT260Handle = _ft260Handler,
                        });

                        // Verify the handler was added to database
                        if (FT260_DatabaseManager.GetFT260Handler().Count < 2)
                        {
                            throw new InvalidOperationException("FT260 handler was not properly added to the database.");
                        }

                        IsFT260Detected = true; // Update static property
                        _isInitialized = true;

                        _logger.LogInformation("FT260 hardware initialization completed successfully. Handler: {Handler} (Attempt {Attempt})",
                            _ft260Handler, attempt);
                        // The state is pushed from inside the lock here, so a successful start-up
                        // reaches the UI even when the caller ignores the returned value.
                        UpdateDeviceState(true);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "FT260 initialization attempt {Attempt}/{MaxRetries} failed: {ErrorMessage}",
                            attempt, maxRetries, ex.Message);

                        // Cleanup failed attempt
                        await CleanupFailedInitializationAsync();

                        // Single retry optimization - if it's the last attempt and failed
                        if (attempt == maxRetries)
                        {
                            // Check if this is a "no device found" scenario
                            if (ex.Message.Contains("No FT260 devices found") ||
                                ex.Message.Contains("device not found"))
                            {
                                if (isInitialDetection)
                                {
                                    _logger.LogInformation("FT260 device not detected during initial scan - this is normal if device is not connected");
                                }
                                else
                                {
                                    _logger.LogError("FT260 device not found after {MaxRetries} attempts. Please ensure the USB device is properly connected.", maxRetries);
                                }
                            }
                            else
                            {
                                _logger.LogError(ex, "FT260 hardware initialization failed after {MaxRetries} attempts: {ErrorMessage}",
                                    maxRetries, ex.Message);
                            }
                        }
                    }

                    attempt++;
                }

                return false;
            }
            finally
            {
                // Reset initializing flag in finally block to ensure it's always reset
                _isInitializing = false;
                _initializationSemaphore.Release();
            }
        }

        /// <summary>
        /// Cleans up resources after failed initialization
        /// </summary>
        private async Task CleanupFailedInitializationAsync()
        {
            try
            {
                if (_ft260Library != null)
                {
                    await Task.Run(() =>
                    {
                        _ft260Library.CloseFT260();
                    });

                    _ft260Library = null;
                }
                FT260_DatabaseManager.ClearFT260Handler();

                // Add a new empty database entry to prevent GetFT260Handler() from returning empty
                FT260_DatabaseManager.AddFT260Handler(new FT260_Database());

                _ft260Handler = IntPtr.Zero;
                _isInitialized = false;
                IsFT260Detected = false;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Error during cleanup after failed initialization: {ErrorMessage}", ex.Message);
            }
        }

        /// <summary>
        /// Cleans up FT260 hardware resources
        /// </summary>
        private async Task CleanupHardwareAsync()
        {
            // Use semaphore to prevent concurrent cleanup
            await _initializationSemaphore.WaitAsync();

            try
            {
                _logger.LogInformation("Cleaning up FT260 hardware...");

                if (_ft260Library != null)
                {
                    await Task.Run(() =>
                    {
                        try
                        {
                            _ft260Library.CloseFT260();
                            _logger.LogInformation("FT260 library closed successfully");
                        }
                        catch (Exception ex)
                        {
                            _logger.LogWarning(ex, "Error closing FT260 library: {Message}", ex.Message);
                        }
                    });

                    _ft260Library = null;
                }

                // Clear database and reinitialize with an empty entry
                FT260_DatabaseManager.ClearFT260Handler();

                // Add a new empty database entry to prevent GetFT260Handler() from returning empty
                FT260_DatabaseManager.AddFT260Handler(new FT260_Database());

                _isInitialized = false;
                _ft260Handler = IntPtr.Zero;
                IsFT260Detected = false;
                _logger.LogInformation("FT260 cleanup completed");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error during FT260 cleanup: {ErrorMessage}", ex.Message);
            }
            finally
            {
                _initializationSemaphore.Release();
            }
        }

        /// <summary>
        /// Updates device state and notifies subscribers via Messenger only when necessary
        /// </summary>
        /// <param name="isConnected">Current connection status</param>
        /// <param name="isConnecting">Whether device is in connecting state</param>
        private void UpdateDeviceState(bool isConnected, bool isConnecting = false)
        {
            try
            {
                // Only update and broadcast if the connection state has actually changed

                if (LastConnectionStatus == isConnected && !isConnecting)
                {
                    return;
                }

                IsFT260Detected = isConnected;
                LastConnectionStatus = isConnected;

                string connectionState;
                if (isConnecting)
                {
                    connectionState = "Device Connecting...";
                }
                else if (isConnected)
                {
                    connectionState = "Device Connected";
                }
                else
                {
                    connectionState = "Device disconnect";
                }

                _logger.LogInformation("FT260 connection state: {State}", connectionState);
                _messenger.Send(new DeviceConnectionChanged(isConnected));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating FT260 state: {Message}", ex.Message);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Validates that FT260 initialization is complete and all required resources are available
        /// </summary>
        /// <returns>True if FT260 is fully initialized, false otherwise</returns>
        public bool ValidateInitialization()
        {
            try
            {
                if (!_isInitialized || _ft260Library == null)
                {
                    return false;
                }

                var ft260Handler = FT260_DatabaseManager.GetFT260Handler();
                if (ft260Handler.Count < 2)
                {
                    _logger.LogWarning("FT260 handler not found in database during validation");
                    return false;
                }

                // Index 1 is the first real entry, because index 0 is the blank placeholder that
                // the cleanup methods and the static initializer put in.
                if (ft260Handler[1].FT260Handle == IntPtr.Zero)
                {
                    _logger.LogWarning("FT260 handler is invalid during validation");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "FT260 validation failed: {ErrorMessage}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reinitializes the FT260 hardware (useful for recovery scenarios)
        /// </summary>
        /// <returns>True if reinitialization successful, false otherwise</returns>
        public async Task<bool> ReinitializeAsync()
        {
            _logger.LogInformation("Reinitializing FT260 hardware...");

            // Cleanup always runs first so that InitializeHardwareAsync does not return early on
            // the already-initialized check.
            await CleanupHardwareAsync();
            // A failed reinitialisation is sent as a disconnect, as a reconnection's would be.
            bool reinitialized = await InitializeHardwareAsync();
            UpdateDeviceState(isConnected: reinitialized, isConnecting: false);
            return reinitialized;
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            if (_disposed) return;

            _disposed = true;
            _logger.LogInformation("Disposing FT260Manager...");

            try
            {
                // Stop device monitoring first to prevent new events
                if (_arrivalWatcher != null)
                {
                    _arrivalWatcher.Stop();
                    _arrivalWatcher.Dispose();
                    _arrivalWatcher = null;
                }

                if (_removalWatcher != null)
                {
                    _removalWatcher.Stop();
                    _removalWatcher.Dispose();
                    _removalWatcher = null;
                }

                // Synchronous cleanup to avoid blocking in Dispose
                CleanupHardwareSync();

                // Dispose semaphore
                _initializationSemaphore?.Dispose();

                _logger.LogInformation("FT260Manager disposed successfully");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error disposing FT260Manager: {Message}", ex.Message);
            }
        }

        /// <summary>
        /// Synchronous cleanup method for use in Dispose with timeout
        /// </summary>
        private void CleanupHardwareSync()
        {
            try
            {
                if (_ft260Library != null)
                {
                    // Use Task.Run with timeout to prevent hanging on USB operations
                    var closeTask = Task.Run(() =>
                    {
                        try
                        {
                            _ft260Library.CloseFT260();
                        }
                        catch (Exception ex)
                        {
                            _logger.LogWarning(ex, "Error closing FT260 library during disposal: {Message}", ex.Message);
                        }
                    });

                    // Wait for close operation with timeout
                    if (!closeTask.Wait(TimeSpan.FromSeconds(3)))
                    {
                        _logger.LogWarning("FT260 close operation timed out during disposal");
                    }

                    _ft260Library = null;
                }

                // Clear database handlers with error handling
                try
                {
                    FT260_DatabaseManager.ClearFT260Handler();
                    // Add a new empty database entry to prevent GetFT260Handler() from returning empty
                    FT260_DatabaseManager.AddFT260Handler(new FT260_Database());
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Error clearing FT260 database during disposal: {Message}", ex.Message);
                }

                _isInitialized = false;
                _ft260Handler = IntPtr.Zero;
                IsFT260Detected = false;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error during synchronous FT260 cleanup: {Message}", ex.Message);
            }
        }

        #endregion
    }
}
