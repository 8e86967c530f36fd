/*
 * Maps basic proximity settings from the view to register writes on the sensor. Command parameters
 * such as "PS_ON:ON" are turned into keys in the action dictionary, which ConfigureActions fills.
 * The matching action runs on a worker thread. Three mode flags are kept mutually exclusive, and
 * every change to one of them is broadcast as ProxModeSelectChanged. ReadingStatusChanged messages
 * enable or disable the toggle buttons.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Threading.Tasks;
using System.Windows;
using Bratalia.Demo.Core;
using Bratalia.Demo.Core.Messages;
using Bratalia.Demo.Core.Products.Base;
using Bratalia.Demo.Core.Services;

namespace VCNL36829UM.Proximity.Basic
{
    public partial class Basic_ViewModel : ViewModelBase, IRecipient<ReadingStatusChanged>
    {
        private readonly ProxSensor _prox;
        private readonly IMessenger _messenger;
        private readonly SensorControlService _proximityDataService;

        public Basic_ViewModel(ProxSensor prox, IMessenger messenger, SensorControlService proximityDataService)
        {
            _prox = prox ?? throw new ArgumentNullException(nameof(prox));
            _messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));
            _proximityDataService = proximityDataService;

            // The action dictionary is filled before any setting command can look up a key. The
            // assignments below match the field initializers, so the generated setters see no
            // change and send no mode message.
            this.ConfigureActions();
            // 指定單選預設值; 自動模式,PS_ON,PS_CAL
            this.IsAutoModeSelected = true;
            this.IsPS_ONSelected = true;
            this.IsPS_CALSelected = true;
            this.IsActive = true;
        }

        #region Action Dictionary
        protected override void ConfigureActions()
        {
            _actions.Clear();

            // With a null sensor the dictionary stays empty, so every setting key is reported as
            // unknown.
            if (_prox == null) return;

            _actions["PS_AUTO_EN"] = () => _prox.SET_PS_MODE(RegisterTable.PS_CONF1.Low.PS_MODE.PS_MODE_AUTO_MODE);
            // Single and continuous AF both write the same AF mode value; they differ only in the
            // selection flags set in SettingSelected.
            _actions["PS_AF_SINGLE_EN"] = () => _prox.SET_PS_MODE(RegisterTable.PS_CONF1.Low.PS_MODE.PS_MODE_AF_MODE);
            _actions["PS_AF_CONT_EN"] = () => _prox.SET_PS_MODE(RegisterTable.PS_CONF1.Low.PS_MODE.PS_MODE_AF_MODE);

            _actions["PS_CAL_EN"] = () => _prox.SET_PS_CAL(RegisterTable.PS_CONF1.Low.PS_CAL.PS_CAL_EN);
            _actions["PS_CAL_DIS"] = () => _prox.SET_PS_CAL(RegisterTable.PS_CONF1.Low.PS_CAL.PS_CAL_DIS);

            _actions["PS_ON_EN"] = () => _prox.SET_PS_ON(RegisterTable.PS_CONF1.Low.PS_ON.PS_ON_EN);
            _actions["PS_ON_DIS"] = () => _prox.SET_PS_ON(RegisterTable.PS_CONF1.Low.PS_ON.PS_ON_DIS);
        }
        #endregion

        [RelayCommand]
        public override async void SettingSelected(object parameter)
        {
            try
            {
                // A parameter with no colon is used as the key directly, for example "PS_CAL_EN".
                var paramString = parameter?.ToString();

                if (paramString != null)
                {
                    string key = paramString;

                    // 處理 ON/OFF 的邏輯
                    if (paramString.Contains(":"))
                    {
                        var parts = paramString.Split(':');

                        if (parts.Length == 2)
                        {
                            var name = parts[0];  // Property名稱
                            var action = parts[1]; // ON 或 OFF

                            // Turning a mode radio button off re-selects that mode and writes
                            // nothing. For example, "PS_AUTO:OFF" sets IsAutoModeSelected back to
                            // true and returns.
                            if (action == "OFF")
                            {
                                if (name == "PS_AUTO" || name == "PS_AF_SINGLE" || name == "PS_AF_CONT")
                                {
                                    if (name == "PS_AUTO")
                                        this.IsAutoModeSelected = true;
                                    else if (name == "PS_AF_SINGLE")
                                        this.IsAFSingleModeSelected = true;
                                    else if (name == "PS_AF_CONT")
                                        this.IsAFContModeSelected = true;

                                    // READ OFF 不做其他動作
                                    return;
                                }
                            }

                            // "PS_CAL:ON" becomes "PS_CAL_EN". Any action other than "ON" becomes
                            // "_DIS", so "PS_CAL:X" maps to "PS_CAL_DIS". A parameter with more
                            // than one colon keeps the full string as its key, which then fails
                            // the lookup.
                            key = action == "ON" ? name + "_EN" : name + "_DIS";

                            // 有連動的選項需特別設置
                            if (name == "PS_AUTO" && action == "ON")
                            {
                                // Each flag change raises its own message. Switching from auto to
                                // AF continuous therefore first sends (false,false,false), then
                                // (false,false,true).
                                this.IsAutoModeSelected = true;
                                this.IsAFSingleModeSelected = false;
                                this.IsAFContModeSelected = false;
                            }
                            else if (name == "PS_AF_SINGLE" && action == "ON")
                            {
                                this.IsAutoModeSelected = false;
                                this.IsAFSingleModeSelected = true;
                                this.IsAFContModeSelected = false;
                                // This message box appears before the mode write below has run.
                                MessageBox.Show("Please initialize sensor manually.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                            else if (name == "PS_AF_CONT" && action == "ON")
                            {
                                this.IsAutoModeSelected = false;
                                this.IsAFSingleModeSelected = false;
                                this.IsAFContModeSelected = true;
                            }
                        }
                    }

                    // The register write runs on a worker thread and is awaited, so a failed write
                    // reaches the catch below and shows a message box.
                    if (_actions.TryGetValue(key, out var act))
                        await Task.Run(act);
                    else
                        throw new ArgumentException($"Unknown setting key: {key}");
                }
                else
                    throw new ArgumentException($"Invalid parameter: {parameter}");
            }
            catch (Exception ex)
            {
                // The method is async void, so the exception is caught here: unknown keys, bad
                // parameters and failed writes all end in a message box.
                MessageBox.Show(ex.Message);
            }
        }

        [RelayCommand]
        async private Task ManualInitial()
        {
            try
            {
                await _proximityDataService.ManualInitial();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        [ObservableProperty]
        private bool _isAutoModeSelected = true;

        [ObservableProperty]
        private bool _isAFSingleModeSelected;

        [ObservableProperty]
        private bool _isAFContModeSelected;

        [ObservableProperty]
        private bool _isPS_ONSelected = true;

        [ObservableProperty]
        private bool _isPS_CALSelected = true;

        [ObservableProperty]
        private bool _isReadingData;

        [ObservableProperty]
        private bool _isToggleButtonEnable = true;

        /// <summary>
        /// The flags follow the message's Value inversely. A Value of true gives IsReadingData
        /// false and disables the toggles; false enables both.
        /// </summary>
        public void Receive(ReadingStatusChanged message)
        {
            IsReadingData = !message.Value;
            if (!IsReadingData)
            {
                IsToggleButtonEnable = false;
                return;
            }
            IsToggleButtonEnable = true;
        }

        #region RealTime Chart
        /// <summary>
        /// The generated setters call these hooks only when a value actually changes.
        /// </summary>
        partial void OnIsAutoModeSelectedChanged(bool value) => SendSelectionChangedMessage();
        partial void OnIsAFSingleModeSelectedChanged(bool value) => SendSelectionChangedMessage();
        partial void OnIsAFContModeSelectedChanged(bool value) => SendSelectionChangedMessage();

        private void SendSelectionChangedMessage()
        {
            // The message carries a snapshot of all three flags in the order auto, AF single, AF
            // continuous.
            _messenger.Send(new ProxModeSelectChanged((IsAutoModeSelected, IsAFSingleModeSelected, IsAFContModeSelected)));
        }
        #endregion
    }
}
