using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using LiveChartsCore.Defaults;
using Bratalia.Demo.UI.Charting;

namespace Bratalia.Demo.UI.DataExport
{
    /// <summary>
    /// Interface for data export service
    /// </summary>
    public interface IDataExportService
    {
        /// <summary>
        /// Enables automatic data logging
        /// </summary>
        Task EnableAutoLoggingAsync();

        /// <summary>
        /// Disables automatic data logging
        /// </summary>
        Task DisableAutoLoggingAsync();

        /// <summary>
        /// Appends a single data point to the daily CSV file
        /// </summary>
        /// <param name="deviceName">Name of the device</param>
        /// <param name="dataPoint">Data point to append</param>
        /// <param name="timestamp">Timestamp of the data point</param>
        Task AppendDataAsync(string deviceName, ObservablePoint dataPoint, DateTime timestamp);

        /// <summary>
        /// Exports data to CSV format and saves it to the specified file path
        /// </summary>
        /// <param name="data">Dictionary of device names and their chart data configurations</param>
        /// <param name="filePath">The path where to save the CSV file</param>
        /// <returns>The file path if successful, or null if cancelled/failed</returns>
        Task<string?> ExportToFileAsync(Dictionary<string, IChartDataConfiguration> data, string filePath);
        
        /// <summary>
        /// Exports data to CSV format and shows a save file dialog
        /// </summary>
        /// <param name="data">Dictionary of device names and their chart data configurations</param>
        /// <returns>The file path if successful, or null if cancelled/failed</returns>
        Task<string?> ShowExportDialogAsync(Dictionary<string, IChartDataConfiguration> data);

        /// <summary>
        /// Gets the default data logging directory path
        /// </summary>
        /// <returns>Path to the data logging directory</returns>
        string GetAutoLogDirectory();

        /// <summary>
        /// Gets the file path for today's data file
        /// </summary>
        /// <returns>Path to today's data file</returns>
        string GetTodaysCsvFilePath();

        /// <summary>
        /// Gets whether automatic logging is enabled
        /// </summary>
        bool IsAutoLoggingEnabled { get; }
        
        /// <summary>
        /// Ensures the CSV file has a proper header
        /// </summary>
        Task EnsureCsvHeaderAsync(string filePath);
        
        /// <summary>
        /// Gets the last data row number from the CSV file
        /// </summary>
        Task<int> GetLastRowNumberAsync(string filePath);
    }
}
