/*
 * Holds the proximity offset settings for the UI and ties their option keys to sensor calls. The
 * constructor requires a ProxSensor and then builds the action table. In that table, two keys
 * enable or disable the PS offset through SET_PS_OFFSET_SELFTEST. Selections arrive through the
 * generated SettingSelectedCommand and are passed on to the base class handler.
 */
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
        /// Not sent to the sensor: EnterCancellation writes CancellationValue.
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
            // Clearing first drops keys from any earlier build, so a repeated call leaves only the
            // entries set below.
            _actions.Clear();

            if (_prox == null) return;

            // Both keys write the PS_OFFSET_EN field in the low byte of PS_CANC, with opposite
            // codes.
            _actions["PS_OFFSET_EN"] = () => _prox.SET_PS_OFFSET_SELFTEST(RegisterTable.PS_CANC.Low.PS_OFFSET_EN.PS_OFFSET_EN);
            _actions["PS_OFFSET_DIS"] = ()=> _prox.SET_PS_OFFSET_SELFTEST(RegisterTable.PS_CANC.Low.PS_OFFSET_EN.PS_OFFSET_DIS);

        }

        [RelayCommand]
        public override void SettingSelected(object parameter)
        {
            base.SettingSelected(parameter);
        }
 
        
    }
}
