using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using Bratalia.Demo.UI.Charting;

namespace Bratalia.Demo.UI.DataExport;

/// <summary>
/// Export dialog: picks a CSV path and writes the chart data there through the export service.
/// </summary>
public partial class Export_ViewModel : ObservableObject
{
    private readonly Dictionary<string, IChartDataConfiguration> _chartData;
    private readonly IDataExportService _dataExportService;
    private Window? _parentWindow;

    [ObservableProperty]
    private string _filePath;

    /// <summary>
    /// Set only after a successful export; the caller reads it once the dialog closed with true.
    /// </summary>
    public string ExportedFilePath { get; private set; } = string.Empty;

    public Export_ViewModel(Dictionary<string, IChartDataConfiguration> chartData, IDataExportService dataExportService, string deviceName)
    {
        _chartData = chartData;
        _dataExportService = dataExportService;
        // Default: a file named after the device in the auto-log folder.
        _filePath = Path.Combine(dataExportService.GetAutoLogDirectory(), $"{deviceName}_Export_{DateTime.Now:yyyyMMdd_HHmmss}.csv");
    }

    public void SetParentWindow(Window window)
    {
        _parentWindow = window;
    }

    [RelayCommand]
    private void Browse()
    {
        var dialog = new SaveFileDialog
        {
            Filter = "CSV files (*.csv)|*.csv",
            FileName = Path.GetFileName(FilePath),
            InitialDirectory = Path.GetDirectoryName(FilePath)
        };
        if (dialog.ShowDialog(_parentWindow) == true)
        {
            FilePath = dialog.FileName;
        }
    }

    [RelayCommand]
    private async Task Export()
    {
        try
        {
            ExportedFilePath = await _dataExportService.ExportToFileAsync(_chartData, FilePath) ?? string.Empty;
            // Closing with true tells ShowExportDialogAsync that the file was written.
            if (_parentWindow != null) _parentWindow.DialogResult = true;
        }
        catch (Exception ex)
        {
            // The dialog stays open, so the user can pick another path and try again.
            MessageBox.Show(ex.Message, "Export failed", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        if (_parentWindow != null) _parentWindow.DialogResult = false;
    }
}
