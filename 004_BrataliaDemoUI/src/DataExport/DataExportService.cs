/*
 * Writes sensor chart data to CSV files in two ways. Auto-logging appends one row per sample to a
 * daily file in a "Data Log" folder under the working directory, and it only writes while the flag
 * set by EnableAutoLoggingAsync and DisableAutoLoggingAsync is on. Manual export builds one CSV
 * from every chart in a dictionary and writes it to a given path. ShowExportDialogAsync checks
 * that there is data, then opens a modal window on the UI dispatcher and hands it this service and
 * the device name. Concurrent appends share one semaphore that covers both the header check and
 * the row write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Bratalia.Demo.Core.Products.Abstractions;
using Bratalia.Demo.UI.Charting;

namespace Bratalia.Demo.UI.DataExport;

/// <summary>
/// Service for exporting timeseries chart data to file
/// </summary>
public class DataExportService : IDataExportService
{
    /// <summary>
    /// Captured once in the constructor, so a later change of the current directory does not move
    /// the log folder.
    /// </summary>
    private readonly string _baseDirectory;
    /// <summary>
    /// Used only for DeviceName, which names the daily log file and is passed to the export dialog.
    /// </summary>
    private readonly ISensorDevice _sensorDevice;
    /// <summary>
    /// Plain bool with no locking. The toggles set it and AppendDataAsync reads it before taking
    /// the semaphore.
    /// </summary>
    private bool _isAutoLoggingEnabled = false;
    /// <summary>
    /// Serialises overlapping AppendDataAsync calls on this instance, header check included, so
    /// their lines do not interleave and the header is written once.
    /// </summary>
    private readonly SemaphoreSlim _fileLock = new SemaphoreSlim(1, 1);

    public DataExportService(ISensorDevice sensorDevice)
    {
        _baseDirectory = Directory.GetCurrentDirectory();
        _sensorDevice = sensorDevice;
    }

    public bool IsAutoLoggingEnabled => _isAutoLoggingEnabled;

    /// <summary>
    /// Both toggles finish synchronously and return an already completed task.
    /// </summary>
    public Task EnableAutoLoggingAsync()
    {
        _isAutoLoggingEnabled = true;
        return Task.CompletedTask;
    }

    public Task DisableAutoLoggingAsync()
    {
        _isAutoLoggingEnabled = false;
        return Task.CompletedTask;
    }

    /// <summary>
    /// The name comes from the local clock on every call, so device "S1" logs to "S1_AutoLog_" plus
    /// the yyyyMMdd of the current day, and the first call after midnight starts a new file.
    /// </summary>
    public string GetTodaysCsvFilePath()
    {
        var todayFileName = $"{_sensorDevice.DeviceName}_AutoLog_{DateTime.Now:yyyyMMdd}.csv";
        return Path.Combine(_baseDirectory, "Data Log", todayFileName);
    }

    public string GetAutoLogDirectory()
    {
        return Path.Combine(_baseDirectory, "Data Log");
    }

    /// <summary>
    /// The header is written only when the file does not exist; an existing file, even an empty
    /// one, is left as it is. Any IO error is swallowed, so callers cannot tell that the header is
    /// missing.
    /// </summary>
    public async Task EnsureCsvHeaderAsync(string filePath)
    {
        try
        {
            if (!File.Exists(filePath))
            {
                var dir = Path.GetDirectoryName(filePath);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                await File.WriteAllTextAsync(filePath, $"Timestamp,Device,DataPoint,Value\n");
            }
        }
        catch (Exception ex)
        {
            // Silently handle header creation errors
        }
    }

    /// <summary>
    /// Counts data rows by reading the whole file and subtracting the header line: a header plus 3
    /// rows gives 4 lines and returns 3. A missing file, an empty file or a read error all return
    /// 0.
    /// </summary>
    public async Task<int> GetLastRowNumberAsync(string filePath)
    {
        try
        {
            if (!File.Exists(filePath))
            {
                return 0;
            }

            var lines = await File.ReadAllLinesAsync(filePath);
            return Math.Max(0, lines.Length - 1); // Subtract 1 for header row
        }
        catch (Exception ex)
        {
            // Silently return 0 if error
            return 0;
        }
    }

    public async Task AppendDataAsync(string deviceName, LiveChartsCore.Defaults.ObservablePoint dataPoint, DateTime timestamp)
    {
        try
        {
            // Checked before the semaphore, so appends while logging is off never wait on the
            // lock.
            if (!_isAutoLoggingEnabled)
            {
                return;
            }

            var filePath = GetTodaysCsvFilePath();
            
            // The header check and the append must run under one lock. Otherwise two first calls
            // could both find no file, and the second header write could overwrite a row the first
            // call had already appended.
            await _fileLock.WaitAsync();
            try
            {
                // Ensure header exists
                await EnsureCsvHeaderAsync(filePath);

                // Format timestamp with leading apostrophe to force Excel/spreadsheet text mode
                var fullTimestamp = timestamp.ToString("yyyy-MM-dd HH:mm:ss.fff");
                // The timestamp keeps milliseconds, then gets wrapped in apostrophes and double
                // quotes. A row looks like "'...HH:mm:ss.fff'",S1,3,12.5, with X as the slave
                // address and Y as the reading.
                var timestampForCsv = $"'{fullTimestamp}'";
            
                // Format for CSV: Timestamp,Device,DataPoint,Value (1 sample per line)
                // DataPoint = Slave address (X axis), Value = Sensor reading (Y axis)
                var csvLine = $"\"{timestampForCsv}\",{deviceName},{dataPoint.X},{dataPoint.Y}{Environment.NewLine}";

                // Append under the same lock as the header check
                await Task.Run(() =>
                {
                    // The synchronous append runs on the thread pool but is awaited inside the
                    // lock, so the next caller starts only after this write ends.
                    File.AppendAllText(filePath, csvLine, Encoding.UTF8);
                });
            }
            finally
            {
                // Released in finally, so a failed write does not leave later appends waiting
                // forever.
                _fileLock.Release();
            }
        }
        catch (Exception ex)
        {
            // Silently handle auto-logging errors to avoid disrupting data collection
        }
    }

    /// <summary>
    /// The argument and no-data checks throw inside the try. Callers therefore always receive an
    /// InvalidOperationException with a "Failed to export data:" prefix, and the original exception
    /// is kept as its inner exception.
    /// </summary>
    public async Task<string> ExportToFileAsync(Dictionary<string, IChartDataConfiguration> chartData, string filePath)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("File path cannot be empty", nameof(filePath));
            }

            // One chart with at least one point is enough to export. Both an empty dictionary and
            // all-empty charts are rejected.
            if (!chartData.Any() || chartData.Values.All(config => !config.ChartData.Any()))
            {
                throw new InvalidOperationException("No data available to export.");
            }

            var csv = new StringBuilder();
            csv.AppendLine("Timestamp,Device,DataPoint,Value");

            // Export each device's data - each sample on separate row
            foreach (var kvp in chartData)
            {
                var deviceName = kvp.Key;
                var config = kvp.Value;

                for (int i = 0; i < config.ChartData.Count; i++)
                {
                    // Timestamps are matched to points by index. With 5 points and 3 timestamps,
                    // rows 3 and 4 put the X value as text in the timestamp column, and so does a
                    // stored DateTime.MinValue.
                    var point = config.ChartData[i];
                    // Get the actual timestamp from the config (when the reading was recorded)
                    var timestamp = i < config.Timestamps.Count ? config.Timestamps[i] : DateTime.MinValue;
                    
                    // Format timestamp with leading apostrophe to force Excel/spreadsheet text mode
                    var timestampString = timestamp != DateTime.MinValue 
                        ? timestamp.ToString("yyyy-MM-dd HH:mm:ss.fff")
                        : point.X?.ToString() ?? string.Empty;
                    // Unlike auto-log rows, the apostrophe-wrapped timestamp here gets no
                    // surrounding double quotes.
                    var timestampForCsv = $"'{timestampString}'";
                    // DataPoint = Slave address (X axis), Value = Sensor reading (Y axis)
                    csv.AppendLine($"{timestampForCsv},{deviceName},{point.X},{point.Y}");
                }
            }

            // Ensure directory exists
            var directory = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Replaces any existing file at the path, and the same path is returned unchanged.
            await File.WriteAllTextAsync(filePath, csv.ToString());
            return filePath;
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException($"Failed to export data: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Returns the exported path, or an empty string when there is no data, the dialog is cancelled
    /// or an error occurs. Errors are shown in a message box and not rethrown.
    /// </summary>
    public async Task<string> ShowExportDialogAsync(Dictionary<string, IChartDataConfiguration> chartData)
    {
        try
        {
            if (!chartData.Any() || chartData.Values.All(config => !config.ChartData.Any()))
            {
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(
                    () => System.Windows.MessageBox.Show("No data available to export.", "No Data", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information)
                );
                return string.Empty;
            }

            // Show the export dialog on the UI thread
            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                // Already on the UI thread, so the dialog runs directly and ShowDialog blocks
                // until the window closes.
                return ShowExportDialogInternal(chartData);
            }
            else
            {
                // Marshals dialog creation and display onto the UI thread, because WPF windows
                // must be created on the dispatcher's thread.
                return await System.Windows.Application.Current.Dispatcher.InvokeAsync(
                    () => ShowExportDialogInternal(chartData)
                );
            }
        }
        catch (Exception ex)
        {
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(
                () => System.Windows.MessageBox.Show($"Error opening export dialog:\n{ex.Message}", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error)
            );
            return string.Empty;
        }
    }

    private string ShowExportDialogInternal(Dictionary<string, IChartDataConfiguration> chartData)
    {
        var viewModel = new Export_ViewModel(chartData, this, _sensorDevice.DeviceName);
        var exportView = new Export_View(viewModel);
        
        if (System.Windows.Application.Current.MainWindow != null)
        {
            // Centring on the main window only happens when one exists; otherwise the window's own
            // startup location applies.
            exportView.Owner = System.Windows.Application.Current.MainWindow;
            exportView.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
        }

        viewModel.SetParentWindow(exportView);

        var result = exportView.ShowDialog();
        // A path counts only when the dialog result is true and the view model holds a non-empty
        // path. A false or null result gives an empty string.
        if (result == true && !string.IsNullOrEmpty(viewModel.ExportedFilePath))
        {
            return viewModel.ExportedFilePath;
        }
        
        return string.Empty;
    }
}
