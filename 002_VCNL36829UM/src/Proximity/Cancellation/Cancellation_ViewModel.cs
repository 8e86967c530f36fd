using System;
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Bratalia.Demo.Core;
using Bratalia.Demo.Core.Products.Base;

namespace VCNL36829UM.Proximity.Cancellation
{
    public partial class Cancellation_ViewModel : ViewModelBase
    {
        private readonly ProxSensor _prox;

         [ObservableProperty]
        public bool _isPSOFFSET_SELSelected = true;
        [ObservableProperty]
        public bool _isPSOFFSETSelected;
        /// <summary>
        /// Offset sent by EnterCancellation. The view lets only digits be typed, so a minus sign
        /// cannot be entered by keyboard.
        /// </summary>
        [ObservableProperty]
        public int _IsCancellationValue=0;
        public Cancellation_ViewModel(ProxSensor prox)
        {
            _prox = prox ?? throw new ArgumentNullException(nameof(prox));
            ConfigureActions();
        }
    
        protected override void ConfigureActions()
        {
            _actions.Clear();

            if (_prox == null) return;

            // Both keys go through the same setter, each passing the opposite register value.
            _actions["PS_OFFSET_EN"] = () => _prox.SET_PS_OFFSET_SELFTEST(RegisterTable.CANC.Low.PS_OFFSET_EN.PS_OFFSET_EN);
            _actions["PS_OFFSET_DIS"] = ()=> _prox.SET_PS_OFFSET_SELFTEST(RegisterTable.CANC.Low.PS_OFFSET_EN.PS_OFFSET_DIS);

        }

        [RelayCommand]
        public override void SettingSelected(object parameter)
        {
            base.SettingSelected(parameter);
        }
 
        /// <summary>
        /// Runs on each spinner change and writes the current value as it stands. No range check is
        /// done at this point.
        /// </summary>
        [RelayCommand]
        public void EnterCancellation()
        {
            Console.WriteLine($" Value: {IsCancellationValue}");
            _prox.SET_PS_OFFSET(IsCancellationValue);
        }
        
    }
}
