using System;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Bratalia.Demo.Core.Messages;
using Bratalia.Demo.Core.Products.Base;
using Bratalia.Demo.Core;
using static VCNL36829UM.Proximity.ProxSensor;
using System.Numerics;
using SkiaSharp;
using HandyControl.Controls;
using HandyControl.Data;

namespace VCNL36829UM.Proximity.MeasurementRate
{
    public partial class MeasurementRate_ViewModel : ViewModelBase, IRecipient<ReadingStatusChanged>
    {
        private readonly ProxSensor _prox;
        private readonly IMessenger _messenger;
        // Quick spinner steps write one at a time, in the order they were made.
        private readonly SemaphoreSlim _psWaitLock = new(1, 1);

        [ObservableProperty] private int _pSwaitValue;
        [ObservableProperty] private string _calculatedValue = " = 2.5 ms";
        [ObservableProperty] private double _readingIntervalValue = 100;
        [ObservableProperty] private bool _isReadingSpeedEnabled = true;

        // Constructor to initialize the ViewModel
        public MeasurementRate_ViewModel(ProxSensor prox, IMessenger messenger)
        {
            _prox = prox ?? throw new ArgumentNullException(nameof(prox));
            _messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));
            // Activating registers this instance as a ReadingStatusChanged recipient.
            IsActive = true;
        }

        [RelayCommand]
        private async Task SetPSWait()
        {
            // The write is awaited, so a failure inside the Task.Run body also shows a message box.
            await _psWaitLock.WaitAsync();
            try
            {
                // Ensure PS-WAIT is within 0-254 and update UI if clamped
                int clampedValue = Math.Clamp(PSwaitValue, 0, 254);
                // Writing back only on change avoids a redundant property notification when the
                // input is already in range.
                if (clampedValue != PSwaitValue)
                {
                    PSwaitValue = clampedValue;
                }

                // Calculate the resulting wait time
                // The period is one step longer than the register value: 0 gives 2.5 ms, 254 gives
                // 637.5 ms. The initial text matches a value of 0.
                CalculatedValue = $" = {2.5 * (clampedValue + 1):F1} ms";

                // Set PS-WAIT WITHOUT blocking the UI
                await Task.Run(() =>
                {
                    // The cast cannot overflow because the value was clamped to 0–254 above.
                    _prox.SET_PS_WAIT((byte)clampedValue);
                });
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show($"Error setting PS-WAIT: {e.Message}");
            }
            finally
            {
                _psWaitLock.Release();
            }
        }
        [RelayCommand]
        private void SetReadingInterval()
        {
            try
            {
                // While the flag is false the new interval is silently dropped, not queued for
                // later.
                if (IsReadingSpeedEnabled)
                    _messenger.Send(new ReadingIntervalChanged(ReadingIntervalValue));
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show($"Error setting reading interval: {e.Message}");
            }
        }
        public void Receive(ReadingStatusChanged message)
        {
            // Polling speed can only be changed while reading is stopped, so a true status
            // disables it.
            IsReadingSpeedEnabled = !message.Value;

        }
    }
}
