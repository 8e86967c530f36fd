using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Threading.Tasks;
using System.Windows;
using Bratalia.Demo.Core.Products.Base;

namespace VCNL36829UM.Proximity.Cancellation
{
    public partial class Cancellation_ViewModel : ViewModelBase
    {
        [ObservableProperty]
        private double _cancellationValue = 0;

        [RelayCommand]
        private async Task EnterCancellation()
        {
            try
            {
                // The double is cast to ushort before the background task starts; the task is
                // awaited, so errors inside SET_PS_CANC are caught by this block too.
                var cancelValue = (ushort)CancellationValue;
                await Task.Run(() => _prox.SET_PS_CANC(cancelValue));
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error setting PS-CANC: {ex.Message}");
            }
        }
    }
}
