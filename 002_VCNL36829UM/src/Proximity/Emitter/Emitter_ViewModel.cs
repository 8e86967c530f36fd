/*
 * Drives the proximity emitter settings: the LED current enable, one of six drive currents and one
 * of sixteen integration times. Each choice is a key in the action table that the constructor
 * builds. Each key is bound to a ProxSensor setter for a field in the low byte of PS_CONF3 or the
 * high byte of PS_CONF2. Boolean flags hold the UI state. The integration time is held as a string
 * in SelectedPSIT, and its change handler forwards that string through the same command, so the
 * string itself serves as the key.
 */
using System;
using System.Collections.Generic;
using Bratalia.Demo.Core.Products.Base;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace VCNL36829UM.Proximity.Emitter
{
    public partial class Emitter_ViewModel : ViewModelBase
    {
        private readonly ProxSensor _prox;

        /// <summary>
        /// By default the current is enabled and 8 mA is chosen. The six current flags are separate
        /// properties, and this class does not clear the others when one is set.
        /// </summary>
        [ObservableProperty]
        public bool _isPSCURRENTENSelected = true;
        [ObservableProperty]
        public bool _isPSCURRENT8mASelected = true;
        [ObservableProperty]
        public bool _isPSCURRENT10mASelected = false;
        [ObservableProperty]
        public bool _isPSCURRENT12mASelected = false;
        [ObservableProperty]
        public bool _isPSCURRENT14mASelected = false;
        [ObservableProperty]
        public bool _isPSCURRENT16mASelected = false;
        [ObservableProperty]
        public bool _isPSCURRENT18mASelected = false;

        /// <summary>
        /// The default "50us" is at index 2 in PSITOptions and matches the key bound to PS_IT_3T.
        /// The field initializer raises no change, so this path does not send the default to the
        /// sensor.
        /// </summary>
        [ObservableProperty]
        private string _selectedPSIT = "50us";

        /// <summary>
        /// Every entry must match an _actions key exactly, including the "us" suffix. The option at
        /// index i maps to PS_IT_(i+1)T; for example, "375us" at index 15 maps to PS_IT_16T.
        /// </summary>
        public List<string> PSITOptions { get; } = new List<string>
        {
            "12.5us", "25us", "50us", "75us", "100us", "125us", "150us", "175us",
            "200us", "225us", "250us", "275us", "300us", "325us", "350us", "375us"
        };

        public Emitter_ViewModel(ProxSensor prox)
        {
            _prox = prox ?? throw new ArgumentNullException(nameof(prox));
            ConfigureActions();
        }

        protected override void ConfigureActions()
        {
            _actions.Clear();

            if (_prox == null) return;

            // The enable and disable keys write the same PS_CURRENT_EN field with opposite codes.
            _actions["PS_CURRENT_EN"]  = ()=> _prox.SET_PS_CURRENT_EN(RegisterTable.PS_CONF3.Low.PS_CURRENT_EN.PS_CURRENT_EN);
            _actions["PS_CURRENT_DIS"] = ()=> _prox.SET_PS_CURRENT_EN(RegisterTable.PS_CONF3.Low.PS_CURRENT_EN.PS_CURRENT_DIS);

            // There are six current keys, one for each code from 8 mA to 18 mA in steps of 2 mA.
            _actions["PS_CURRENT_8mA"]  = ()=> _prox.SET_PS_CURRENT(RegisterTable.PS_CONF3.Low.PS_CURRENT.PS_CURRENT_8mA);
            _actions["PS_CURRENT_10mA"] = ()=> _prox.SET_PS_CURRENT(RegisterTable.PS_CONF3.Low.PS_CURRENT.PS_CURRENT_10mA);
            _actions["PS_CURRENT_12mA"] = ()=> _prox.SET_PS_CURRENT(RegisterTable.PS_CONF3.Low.PS_CURRENT.PS_CURRENT_12mA);
            _actions["PS_CURRENT_14mA"] = ()=> _prox.SET_PS_CURRENT(RegisterTable.PS_CONF3.Low.PS_CURRENT.PS_CURRENT_14mA);
            _actions["PS_CURRENT_16mA"] = ()=> _prox.SET_PS_CURRENT(RegisterTable.PS_CONF3.Low.PS_CURRENT.PS_CURRENT_16mA);
            _actions["PS_CURRENT_18mA"] = ()=> _prox.SET_PS_CURRENT(RegisterTable.PS_CONF3.Low.PS_CURRENT.PS_CURRENT_18mA);

            // The integration-time keys are the display strings, so a ComboBox selection maps
            // straight to a register code: one PS_IT step of 25us per option, 12.5us being 1T.
            _actions["12.5us"]  = ()=> _prox.SET_PS_IT(RegisterTable.PS_CONF2.High.PS_IT.PS_IT_1T);
            _actions["25us"]    = ()=> _prox.SET_PS_IT(RegisterTable.PS_CONF2.High.PS_IT.PS_IT_2T);
            _actions["50us"]    = ()=> _prox.SET_PS_IT(RegisterTable.PS_CONF2.High.PS_IT.PS_IT_3T);
            _actions["75us"]    = ()=> _prox.SET_PS_IT(RegisterTable.PS_CONF2.High.PS_IT.PS_IT_4T);
            _actions["100us"]   = ()=> _prox.SET_PS_IT(RegisterTable.PS_CONF2.High.PS_IT.PS_IT_5T);
            _actions["125us"]   = ()=> _prox.SET_PS_IT(RegisterTable.PS_CONF2.High.PS_IT.PS_IT_6T);
            _actions["150us"]   = ()=> _prox.SET_PS_IT(RegisterTable.PS_CONF2.High.PS_IT.PS_IT_7T);
            _actions["175us"]   = ()=> _prox.SET_PS_IT(RegisterTable.PS_CONF2.High.PS_IT.PS_IT_8T);
            _actions["200us"]   = ()=> _prox.SET_PS_IT(RegisterTable.PS_CONF2.High.PS_IT.PS_IT_9T);
            _actions["225us"]   = ()=> _prox.SET_PS_IT(RegisterTable.PS_CONF2.High.PS_IT.PS_IT_10T);
            _actions["250us"]   = ()=> _prox.SET_PS_IT(RegisterTable.PS_CONF2.High.PS_IT.PS_IT_11T);
            _actions["275us"]   = ()=> _prox.SET_PS_IT(RegisterTable.PS_CONF2.High.PS_IT.PS_IT_12T);
            _actions["300us"]   = ()=> _prox.SET_PS_IT(RegisterTable.PS_CONF2.High.PS_IT.PS_IT_13T);
            _actions["325us"]   = ()=> _prox.SET_PS_IT(RegisterTable.PS_CONF2.High.PS_IT.PS_IT_14T);
            _actions["350us"]   = ()=> _prox.SET_PS_IT(RegisterTable.PS_CONF2.High.PS_IT.PS_IT_15T);
            _actions["375us"]   = ()=> _prox.SET_PS_IT(RegisterTable.PS_CONF2.High.PS_IT.PS_IT_16T);
        }

        // Called automatically when SelectedPSIT changes
        partial void OnSelectedPSITChanged(string value)
        {
            // The generated setter calls this only when the new value differs from the old one, so
            // picking the option already shown sends nothing. The chosen string becomes the
            // command parameter.
            SettingSelectedCommand?.Execute(value);
        }

        /// <summary>
        /// The RelayCommand attribute generates SettingSelectedCommand, the command that
        /// OnSelectedPSITChanged above invokes.
        /// </summary>
        [RelayCommand]
        public override void SettingSelected(object parameter)
        {
            base.SettingSelected(parameter);
        }
    }
}
