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
        private void EnterCancellation()
        {
            try
            {
                // The double is cast to ushort before the background task starts, so a conversion
                // failure surfaces here on the UI thread; errors inside SET_PS_CANC are not caught
                // by this block.
                var cancelValue = (ushort)CancellationValue;
                Task.Run(() => _prox.SET_PS_CANC(cancelValue));
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error setting PS-CANC: {ex.Message}");
            }
        }
    }
}
