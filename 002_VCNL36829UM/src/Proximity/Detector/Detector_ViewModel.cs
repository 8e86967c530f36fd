/*
 * Exposes the proximity detector settings as selection flags for the UI and as named actions:
 * shutdown, gain, high-gain mode and the three photodiode enables. Each action writes one register
 * field through the ProxSensor. The constructor rejects a null sensor and fills the action table,
 * and selections then come in through the generated SettingSelectedCommand and are passed to the
 * base class. The lambdas only capture the sensor, so building the table sends nothing to the
 * device.
 */
using System;
using Bratalia.Demo.Core.Products.Base;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace VCNL36829UM.Proximity.Detector
{
    public partial class Detector_ViewModel : ViewModelBase
    {
        private readonly ProxSensor _prox;

        /// <summary>
        /// The initial UI state is shutdown off, high gain x2, gain x4 and all three photodiodes
        /// on. Nothing in this class writes these defaults to the sensor.
        /// </summary>
        [ObservableProperty]
        public bool _ispssdSelected = false;
        [ObservableProperty]
        public bool _ispshgx1Selected = false;
        [ObservableProperty]
        public bool _ispshgx2Selected = true;
        [ObservableProperty]
        public bool _ispsGAINx1Selected = false;
        [ObservableProperty]
        public bool _ispsGAINx2Selected = false;
        [ObservableProperty]
        public bool _ispsGAINx4Selected = true;
        [ObservableProperty]
        public bool _ispspd1Selected = true;
        [ObservableProperty]
        public bool _ispspd2Selected = true;
        [ObservableProperty]
        public bool _ispspd3Selected = true;

        public Detector_ViewModel(ProxSensor prox)
        {
            _prox = prox ?? throw new ArgumentNullException(nameof(prox));
            ConfigureActions();
        }

        protected override void ConfigureActions()
        {
            _actions.Clear();

            if (_prox == null) return;

            // Shutdown has separate enable and disable keys, and both write the PS_SD field in the
            // high byte of PS_CONF1.
            _actions["PS_SD_EN"]     = ()=> _prox.SET_PS_SD(RegisterTable.PS_CONF1.High.PS_SD.PS_SD_EN);
            _actions["PS_SD_DIS"]    = ()=> _prox.SET_PS_SD(RegisterTable.PS_CONF1.High.PS_SD.PS_SD_DIS);

            // Gain takes one of three codes in the high byte of PS_CONF3. That byte also holds the
            // high-gain and photodiode fields below.
            _actions["PS_GAIN_x1"]   = ()=> _prox.SET_PS_GAIN(RegisterTable.PS_CONF3.High.PS_GAIN.PS_GAIN_x1);
            _actions["PS_GAIN_x2"]   = ()=> _prox.SET_PS_GAIN(RegisterTable.PS_CONF3.High.PS_GAIN.PS_GAIN_x2);
            _actions["PS_GAIN_x4"]   = ()=> _prox.SET_PS_GAIN(RegisterTable.PS_CONF3.High.PS_GAIN.PS_GAIN_x4);

            _actions["PS_HG_x1"]     = ()=> _prox.SET_PS_HG(RegisterTable.PS_CONF3.High.PS_HG.PS_HG_x1);
            _actions["PS_HG_x2"]     = ()=> _prox.SET_PS_HG(RegisterTable.PS_CONF3.High.PS_HG.PS_HG_x2);

            // Each photodiode has its own EN and DIS key pair, so PD1 to PD3 can be switched
            // independently of each other.
            _actions["PD1_EN"]       = ()=> _prox.SET_PD1_EN(RegisterTable.PS_CONF3.High.PD1_EN.PD1_EN_EN);
            _actions["PD2_EN"]       = ()=> _prox.SET_PD2_EN(RegisterTable.PS_CONF3.High.PD2_EN.PD2_EN_EN);
            _actions["PD3_EN"]       = ()=> _prox.SET_PD3_EN(RegisterTable.PS_CONF3.High.PD3_EN.PD3_EN_EN);

            _actions["PD1_DIS"]      = ()=> _prox.SET_PD1_EN(RegisterTable.PS_CONF3.High.PD1_EN.PD1_EN_DIS);
            _actions["PD2_DIS"]      = ()=> _prox.SET_PD2_EN(RegisterTable.PS_CONF3.High.PD2_EN.PD2_EN_DIS);
            _actions["PD3_DIS"]      = ()=> _prox.SET_PD3_EN(RegisterTable.PS_CONF3.High.PD3_EN.PD3_EN_DIS);
        }

        /// <summary>
        /// The RelayCommand attribute generates SettingSelectedCommand, which the view uses to pass
        /// the chosen key.
        /// </summary>
        [RelayCommand]
        public override void SettingSelected(Object parameter)
        {
            base.SettingSelected(parameter);
        }
    }
}
