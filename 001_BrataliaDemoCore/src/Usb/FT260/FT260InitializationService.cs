using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Bratalia.Demo.Core.Usb.FT260;

namespace Bratalia.Demo.Core.Usb.FT260;


/// <summary>
/// Service responsible for FT260 hardware initialization at application startup.
/// This service ensures proper FT260 setup before the MainWindow is created.
/// </summary>
public class FT260InitializationService : IDisposable
{
    private readonly ILogger<FT260InitializationService> _logger;
    
    private FT260_Library _ft260Library;
    private IntPtr _ft260Handler;
    private bool _isInitialized;
    private bool _disposed;

    /// <summary>
    /// Static, so every instance shares it. A successful attempt sets it, and only CleanupSync
    /// clears it; CleanupAsync and ReinitializeAsync leave it as it is.
    /// </summary>
    public static bool IsFT260Detected = false;

    /// <summary>
    /// Gets a value indicating whether FT260 has been successfully initialized.
    /// </summary>
    public bool IsInitialized => _isInitialized;
    
    /// <summary>
    /// Gets the FT260 library instance. Available only after initialization.
    /// </summary>
    internal FT260_Library FT260Library => _ft260Library;

    /// <summary>
    /// Initializes a new instance of the <see cref="FT260InitializationService"/> class.
    /// </summary>
    /// <param name="logger">Logger instance for diagnostics.</param>
    public FT260InitializationService(ILogger<FT260InitializationService> logger = null)
    {
        // A null logger is allowed; logging then goes to a no-op sink.
        _logger = logger ?? NullLogger<FT260InitializationService>.Instance;
    }

    /// <summary>
    /// Initializes FT260 hardware asynchronously during application startup with retry logic.
    /// This method must be called before creating MainWindow or other UI components.
    /// </summary>
    /// <returns>True if initialization succeeds, false otherwise.</returns>
    public async Task<bool> InitializeAsync()
    {
        // Repeated calls return true without touching the hardware, so ReinitializeAsync must
        // clean up first to force a fresh open.
        if (_isInitialized)
        {
            _logger.LogInformation("FT260 is already initialized.");
            return true;
        }

        const int maxRetries = 3;
        
        for (int attempt = 1; attempt <= maxRetries; attempt++)
        {
            try
            {
                _logger.LogInformation("Starting FT260 hardware initialization... (Attempt {Attempt}/{MaxRetries})", attempt, maxRetries);

                // Add delay between retry attempts
                if (attempt > 1)
                {
                    // The first attempt does not wait; attempt 2 waits 1000 ms and attempt 3 waits
                    // 1500 ms, 2500 ms in all.
                    _logger.LogInformation("Waiting {Delay}ms for USB device enumeration...", 500 * attempt);
                    await Task.Delay(500 * attempt);
                }

                // Initialize FT260 library instance
                _ft260Library = new FT260_Library();

                // Initialize FT260 hardware (this can throw if no device found)
                _ft260Handler = (IntPtr)_ft260Library.Init_SensorBratalia();
                
                // A non-OK status is turned into an exception so it takes the same cleanup and
                // retry path as a thrown error.
                if (_ft260Library.Status != FT260_Library.FT260_STATUS.FT260_OK)
                {
                    throw new InvalidOperationException($"FT260 initialization failed with status: {_ft260Library.Status}");
                }

                // Initialize database manager and add FT260 handler
                FT260_DatabaseManager.AddFT260Handler(new FT260_Database
                {
                    FT260Handle = _ft260Handler
                });

                // Validate that FT260 handler was properly stored in database
                var databaseCheck = FT260_DatabaseManager.GetFT260Handler();

                // Cleanup clears the registry and adds one empty entry, so after this add it is
                // expected to hold at least two; ValidateInitialization reads the handle from
                // index 1.
                if (databaseCheck.Count < 2)
                {
                    throw new InvalidOperationException("FT260 handler was not properly added to the database.");
                }

                // Mark as initialized
                IsFT260Detected = true;
                // Both flags are set only after the handle is registered and checked, so a failed
                // attempt never leaves them true.
                _isInitialized = true;

                _logger.LogInformation("FT260 hardware initialization completed successfully. Handler: {Handler} (Attempt {Attempt})", _ft260Handler, attempt);
                return true;
            }
            catch (Exception ex)
            {
                _isInitialized = false;
                
                // Check if this is a "no devices found" error
                bool isNoDeviceError = ex.Message.Contains("No FT260 devices found");
                
                // The no-device case is told apart only by message text; it changes how the
                // failure is logged, not whether a retry happens.
                if (isNoDeviceError)
                {
                    _logger.LogWarning("FT260 device not found on attempt {Attempt}/{MaxRetries}: {ErrorMessage}", attempt, maxRetries, ex.Message);
                }
                else
                {
                    _logger.LogWarning(ex, "FT260 hardware initialization failed on attempt {Attempt}/{MaxRetries}: {ErrorMessage}", attempt, maxRetries, ex.Message);
                }
                
                // Cleanup before retry
                try
                {
                    // This resets to the same state as CleanupAsync, so the next attempt starts
                    // from one empty entry and a fresh library instance. The close runs on the
                    // calling thread here.
                    if (_ft260Library != null)
                    {
                        _ft260Library.CloseFT260();
                        _ft260Library = null;
                    }
                    FT260_DatabaseManager.ClearFT260Handler();
                    FT260_DatabaseManager.AddFT260Handler(new FT260_Database());
                    _ft260Handler = IntPtr.Zero;
                }
                catch (Exception cleanupEx)
                {
                    _logger.LogWarning(cleanupEx, "Error during cleanup after failed initialization attempt: {ErrorMessage}", cleanupEx.Message);
                }

                // The final cleanup mostly resets the registry and the flag. The library was
                // already closed and set to null just above, unless that close threw.
                if (attempt == maxRetries)
                {
                    if (isNoDeviceError)
                    {
                        _logger.LogError("FT260 device not found after {MaxRetries} attempts. Please ensure the USB device is properly connected and recognized by Windows.", maxRetries);
                    }
                    else
                    {
                        _logger.LogError(ex, "FT260 hardware initialization failed after {MaxRetries} attempts: {ErrorMessage}", maxRetries, ex.Message);
                    }
                    
                    // Ensure cleanup is called
                    await CleanupAsync();
                    return false;
                }
            }
        }
        
        // Only reached if maxRetries is below 1; otherwise the loop returns on success or on the
        // last failure.
        return false;
    }

    /// <summary>
    /// Reinitializes FT260 hardware (useful for reset scenarios).
    /// </summary>
    /// <returns>True if reinitialization succeeds, false otherwise.</returns>
    public async Task<bool> ReinitializeAsync()
    {
        _logger.LogInformation("Reinitializing FT260 hardware...");
        
        // Cleanup first
        await CleanupAsync();
        
        // Then initialize again
        return await InitializeAsync();
    }

    /// <summary>
    /// Validates that FT260 is properly initialized and ready for communication.
    /// </summary>
    /// <returns>True if FT260 is ready, false otherwise.</returns>
    public bool ValidateInitialization()
    {
        try
        {
            // This checks only in-memory state and the registry; it does no I/O with the device.
            if (!_isInitialized || _ft260Library == null)
            {
                return false;
            }

            ObservableCollection<FT260_Database> databaseCheck = FT260_DatabaseManager.GetFT260Handler();

            if (databaseCheck.Count < 2)
            {
                _logger.LogWarning("FT260 handler not found in database during validation.");
                return false;
            }

            // A zero handle in slot 1 means the entry is the empty one left by cleanup.
            if (databaseCheck[1].FT260Handle == IntPtr.Zero)
            {
                _logger.LogWarning("FT260 handler is invalid during validation.");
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
    /// Cleans up FT260 resources asynchronously.
    /// </summary>
    private async Task CleanupAsync()
    {
        try
        {
            if (_ft260Library != null)
            {
                // The close runs on the thread pool without a timeout, unlike CleanupSync.
                await Task.Run(() => _ft260Library.CloseFT260());
            }
            
            FT260_DatabaseManager.ClearFT260Handler();
            FT260_DatabaseManager.AddFT260Handler(new FT260_Database());
            _isInitialized = false;
            _ft260Handler = IntPtr.Zero;
            
            _logger.LogInformation("FT260 cleanup completed.");
        }
        catch (Exception ex)
        {
            // If the close throws, the registry reset and flag changes above are skipped.
            _logger.LogError(ex, "Error during FT260 cleanup: {ErrorMessage}", ex.Message);
        }
    }

    /// <summary>
    /// Cleans up FT260 resources synchronously.
    /// </summary>
    private void CleanupSync()
    {
        try
        {
            if (_ft260Library != null)
            {
                // Use a more robust cleanup approach to prevent termination hanging
                var cleanupTask = Task.Run(() =>
                {
                    try
                    {
                        _ft260Library.CloseFT260();
                    }
                    catch (Exception)
                    {
                        // Ignore exceptions during task-based cleanup
                    }
                });

                // Wait for cleanup but with timeout to prevent hanging
                if (!cleanupTask.Wait(TimeSpan.FromSeconds(3)))
                {
                    // The close task is not cancelled and may still be running while the fields
                    // below are reset.
                    _logger.LogWarning("FT260 close operation timed out after 3 seconds");
                }

                _ft260Library = null;
            }
            
            // Handle database cleanup separately
            try
            {
                // Kept in its own try so a registry failure does not skip the flag resets after
                // it.
                FT260_DatabaseManager.ClearFT260Handler();
                FT260_DatabaseManager.AddFT260Handler(new FT260_Database());
            }
            catch (Exception dbEx)
            {
                _logger.LogWarning(dbEx, "Error clearing FT260 database: {ErrorMessage}", dbEx.Message);
            }
            _isInitialized = false;
            _ft260Handler = IntPtr.Zero;
            
            IsFT260Detected = false; // Reset detection flag
            _logger.LogInformation("FT260 cleanup completed successfully");
        }
        catch (Exception ex)
        {
            // Forces the not-initialized state even when cleanup failed part way.
            _logger.LogError(ex, "Error during FT260 cleanup: {ErrorMessage}", ex.Message);
            
            // Still mark as cleaned up even if there was an error
            _isInitialized = false;
            _ft260Handler = IntPtr.Zero;
            IsFT260Detected = false;
            _ft260Library = null;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // Runs once; _disposed is set in finally, so later calls do nothing even after a failed
        // cleanup. A call with disposing false releases nothing.
        if (!_disposed && disposing)
        {
            // Since this is called at application exit, we need to ensure
            // hardware resources are released synchronously
            try
            {
                CleanupSync();
            }
            catch (Exception ex)
            {
                // Don't throw during disposal to avoid blocking application exit
                _logger.LogError(ex, "Error during FT260InitializationService disposal: {ErrorMessage}", ex.Message);
            }
            finally
            {
                _disposed = true;
            }
        }
    }
}
