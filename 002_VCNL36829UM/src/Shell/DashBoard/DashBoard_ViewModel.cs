/*
 * Backs the dashboard: it toggles proximity reading on SensorControlService, shows proximity
 * values and interrupt flags, and tracks connection, slave address and read mode from messenger
 * messages. Stream values pass through Dispatcher.Invoke, so bound properties change on the UI
 * thread. IsReadingData is the shared state, and each change of it is broadcast as
 * ReadingStatusChanged. Messages are received only once IsActive is set at the end of the
 * constructor.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Bratalia.Demo.Core.Messages;
using Bratalia.Demo.Core.Services;
using Bratalia.Demo.Core.Usb.FT260;
using Bratalia.Demo.UI.Charting;

namespace VCNL36829UM.Shell.DashBoard;

public partial class DashBoard_ViewModel : ObservableRecipient,
    IRecipient<SlaveAddressSelectChanged>,
    IRecipient<ProxModeSelectChanged>,
    IRecipient<DeviceConnectionChanged>
{
    private readonly SensorControlService _proximityDataService;
    private readonly ChartViewModel _chartViewModel;
    private readonly IMessenger _messenger;

    private bool _isBridgeConnection;
    /// <summary>
    /// These are the defaults until the first selection message arrives: address 0x60 alone and
    /// auto mode, which match the Start label.
    /// </summary>
    private bool _is0x60Selected = true;
    private bool _is0x51Selected;
    private bool _isAuto = true;
    private bool _isAFSingle;
    private bool _isAFCont;

    [ObservableProperty] private bool _isReadingData;
    [ObservableProperty] private string _buttonStatus = "Start";
    [ObservableProperty] private SolidColorBrush _buttonColor = new((Color)ColorConverter.ConvertFromString("#FF4CAF50"));
    [ObservableProperty] private ushort _sensorPsRead;
    [ObservableProperty] private SolidColorBrush _closeColor = new((Color)ColorConverter.ConvertFromString("#FFAFAFAF"));
    [ObservableProperty] private SolidColorBrush _awayColor = new((Color)ColorConverter.ConvertFromString("#FFAFAFAF"));
    [ObservableProperty] private SolidColorBrush _sunColor = new((Color)ColorConverter.ConvertFromString("#FFAFAFAF"));
    [ObservableProperty] private SolidColorBrush _pSDetectColor = new((Color)ColorConverter.ConvertFromString("#FFAFAFAF"));
    [ObservableProperty] private SolidColorBrush _psTextColor = new(Colors.Yellow);
    [ObservableProperty] private bool _isButtonEnable = true;
    [ObservableProperty] private bool _isClearEnable = true;

    public DashBoard_ViewModel(
        SensorControlService proximityDataService,
        ChartViewModel chartViewModel,
        IMessenger messenger)
    {
        _proximityDataService = proximityDataService;
        _chartViewModel = chartViewModel;
        _messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));
       
        // Both address streams feed one handler, which decides by the current selection and not by
        // the stream that fired; Invoke is synchronous, so the stream's thread waits for the UI
        // update.
        _proximityDataService.Sensor0x60PsStream.Subscribe(data =>
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                UpdateDashBoardValue(data);
            });
        });

        _proximityDataService.Sensor0x51PsStream.Subscribe(data =>
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                UpdateDashBoardValue(data);
            });
        });

        _proximityDataService.SensorInterruptStream.Subscribe(data =>
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                UpdateInterruptStatus(data);
            });
        });
       
        // Setting IsActive makes ObservableRecipient register this instance for its three
        // IRecipient message types.
        IsActive = true;
        // Detection may have finished before this view model existed, and its message was then
        // missed, so the current bridge state is read once here, as DemoWindow_ViewModel does.
        _isBridgeConnection = FT260Manager.IsFT260Detected;
    }

    public void Receive(SlaveAddressSelectChanged message)
    {
        _is0x60Selected = message.Is0x60Selected;
        _is0x51Selected = message.Is0x51Selected;
    }

    /// <summary>
    /// Only single-trigger mode shows Trig, because ReadSensor then fires one measurement per click
    /// instead of toggling a running read.
    /// </summary>
    public void Receive(ProxModeSelectChanged message)
    {
        _isAuto = message.IsAutoMode;
        _isAFCont = message.IsAFCont;
        _isAFSingle = message.IsAFSingle;
        
        // Update button status based on mode
        if (_isAFSingle)
        {
            ButtonStatus = "Trig";
        }
        else
        {
            ButtonStatus = "Start";
        }
    }

    public void Receive(DeviceConnectionChanged message)
    {
        // The stop task is not awaited, so this handler returns while StopAsync and the 300 ms
        // pause still run.
        if (!message.IsConnected && IsReadingData)
        {
            // Device disconnected while reading
            _isBridgeConnection = false;

            StopReadingSensor();
        }
        else if (message.IsConnected)
        {
            _isBridgeConnection = true;
        }
        else
        {
            _isBridgeConnection = false;
        }
    }

    [RelayCommand]
    private async Task ReadSensor()
    {
        try
        {
            if (!_isBridgeConnection)
            {
                System.Windows.MessageBox.Show(
                    "Device is not connected. Please connect the device first.",
                    "Connection Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            // In single-trigger mode IsReadingData stays false, so the label stays Trig. The
            // generated async command cannot run again while it is executing, so the 50 ms delay
            // also spaces out repeated clicks.
            if (!IsReadingData)
            {
                // START READING
                if (_isAFSingle)
                {
                    await _proximityDataService.TriggerReadProximityAsync();
                    await Task.Delay(50);
                }
                else
                {
                    // Because this is set before the start is awaited, ReadingStatusChanged(true)
                    // goes out first. The label turns to Stop only after the start completes, so a
                    // failed start leaves Start showing.
                    IsReadingData = true; // Notify Tab_ViewModel via OnIsReadingDataChanged
                    await _proximityDataService.StartReadProximityAsync(); // readSensorTask started
                    ButtonStatus = "Stop";
                    ButtonColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF43636"));
                }
            }
            else
            {
                // STOP READING
                await StopReadingSensor();
            }
        }
        catch (Exception ex)
        {
            // A failed start has already stopped the service, so the settings are unlocked again.
            IsReadingData = false;
            System.Windows.MessageBox.Show($"Error: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Common stop logic
    /// </summary>
    private async Task StopReadingSensor()
    {
        // Both buttons stay disabled through StopAsync and the 300 ms pause, so no click can
        // restart reading or clear the chart in the middle of a stop.
        IsButtonEnable = false;
        IsClearEnable = false;
        IsReadingData = false; // Notify Tab_ViewModel via OnIsReadingDataChanged
        await _proximityDataService.StopAsync();
        await Task.Delay(300);
       
        // This method can start from a connection message as well as from the button, so the label
        // change is run on the UI thread.
        Application.Current.Dispatcher.Invoke(() =>
        {
            ButtonStatus = "Start";
            ButtonColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF4CAF50"));
        });

        IsButtonEnable = true;
        IsClearEnable = true;
    }

    private void UpdateDashBoardValue(ushort SensorPSdata)
    {
        // A value is shown only when exactly one address is selected, in yellow for 0x60 or cyan
        // for 0x51; otherwise it is dropped and SensorPsRead keeps its last value.
        if (_is0x60Selected && !_is0x51Selected)
        {
            PsTextColor = new SolidColorBrush(Colors.Yellow);
            SensorPsRead = SensorPSdata;
        }
        else if (_is0x51Selected && !_is0x60Selected)
        {
            PsTextColor = new SolidColorBrush(Colors.Cyan);
            SensorPsRead = SensorPSdata;
        }
    }

    [RelayCommand]
    private void ReadINT()
    {
        // The task is discarded, so its exceptions are not observed here, and the indicators
        // change only through SensorInterruptStream.
        _ = Task.Run(() => _proximityDataService.ReadInterrupt());
    }

    private void UpdateInterruptStatus(ushort InterruptData)
    {
        var redColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFF5454"));
        var grayColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFAFAFAF"));

        // Bits 11 to 8 each light one indicator: for example, 0x0A00 turns PSDetect and Close red
        // and leaves Sun and Away gray. Lower bits are ignored.
        PSDetectColor = (InterruptData & 0x0800) != 0 ? redColor : grayColor;
        SunColor = (InterruptData & 0x0400) != 0 ? redColor : grayColor;
        CloseColor = (InterruptData & 0x0200) != 0 ? redColor : grayColor;
        AwayColor = (InterruptData & 0x0100) != 0 ? redColor : grayColor;
    }

    [RelayCommand]
    private void ClearChart()
    {
        _chartViewModel.ClearAllChartData();
    }

    partial void OnIsReadingDataChanged(bool value)
    {
        // The generated setter calls this only on a real change, so setting false when the value
        // is already false sends nothing.
        _messenger.Send(new ReadingStatusChanged(value));
    }
}
