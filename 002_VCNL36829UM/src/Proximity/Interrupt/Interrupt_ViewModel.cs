/*
 * Turns UI choices for the proximity sensor's interrupt settings into sensor register writes, and
 * keeps the bound selection flags consistent. The constructor fills the inherited _actions table
 * with string keys mapped to ProxSensor setter calls. SettingSelected parses a command parameter,
 * adjusts the interrupt and persistence flags, looks up the matching key and runs that write on a
 * background thread. The two threshold commands each write one threshold, then publish both
 * current values through the messenger. Errors in any command are shown in a message box instead
 * of being propagated.
 */
using VCNL36829UM;
using System;
using System.Linq;
using System.Threading.Tasks;
using Bratalia.Demo.Core.Messages;
using Bratalia.Demo.Core.Products.Base;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Input;

namespace VCNL36829UM.Proximity.Interrupt
{
    public partial class Interrupt_ViewModel : ViewModelBase
    {
        /// <summary>
        /// Sensor that every action in the table writes to; the constructor's null check guarantees
        /// it is set before ConfigureActions runs.
        /// </summary>
        private readonly ProxSensor _prox;
        private readonly IMessenger _messenger;

        // Interrupt Config states

        [ObservableProperty]
        private bool _ispssmartintSelected=true;

        [ObservableProperty]
        private bool _ispsstartintSelected;

        [ObservableProperty]
        private bool _ispsspintSelected = true;

        /// <summary>
        /// The four interrupt-mode flags are set together in SettingSelected, so after an ON choice
        /// exactly one of them shows as selected; HIGH_LOW starts out selected.
        /// </summary>
        [ObservableProperty]
        private bool _isPSINTSelected;

        [ObservableProperty]
        private bool _isLogicINTSelected = true;

        [ObservableProperty]
        private bool _isFirsthighINTSelected;

        [ObservableProperty]
        private bool _isTrigHighINTSelected;

        // Persistence states
        [ObservableProperty]
        private bool _isPers1Selected = true;

        /// <summary>
        /// SettingSelected writes only IsPers1Selected, and only when an interrupt mode is turned
        /// on.
        /// </summary>
        [ObservableProperty]
        private bool _isPers2Selected;

        [ObservableProperty]
        private bool _isPers3Selected;

        [ObservableProperty]
        private bool _isPers4Selected;

        /// <summary>
        /// Low and high threshold inputs default to 200 and 3000; they are held as doubles for
        /// binding and cast to ushort before being written.
        /// </summary>
        [ObservableProperty]
        private double _tHDLCancellationValue = 200;

        [ObservableProperty]
        private double _tHDHCancellationValue = 3000;

        public Interrupt_ViewModel(ProxSensor prox, IMessenger messenger)
        {
            // Both dependencies are checked before ConfigureActions, so every action closure
            // captures a non-null sensor.
            _prox = prox ?? throw new ArgumentNullException(nameof(prox));
            _messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));
            ConfigureActions();
        }

        protected override void ConfigureActions()
        {
            // Clearing first lets ConfigureActions run again without leaving stale entries in the
            // table.
            _actions.Clear();
            // Without a sensor the table stays empty, so SettingSelected would report every key as
            // unknown.
            if (_prox is null) return;
            // ----------- PS Conf Commands
            // PS Interrupt Commands
            _actions["PS_INT_EN"] = () =>
            {
                _prox.SET_PS_INT(RegisterTable.PS_CONF1.High.PS_INT.PS_INT_DIS);
            };
            _actions["HIGH_LOW_EN"] = () =>
            {
                _prox.SET_PS_INT(RegisterTable.PS_CONF1.High.PS_INT.PS_INT_LOGIC_MODE);
            };

            _actions["FIRST_HIGH_EN"] = () =>
            {
                _prox.SET_PS_INT(RegisterTable.PS_CONF1.High.PS_INT.PS_INT_FIRST_HIGH);
            };

            _actions["TRIGGER_HIGH_EN"] = () =>
            {
                _prox.SET_PS_INT(RegisterTable.PS_CONF1.High.PS_INT.PS_INT_EN);
            };

            // PS Persistence Commands
            _actions["PS_PERS_1"] = () =>
            {
                _prox.SET_PS_PERS(RegisterTable.PS_CONF1.High.PS_PERS.PS_PERS_1);
            };
            _actions["PS_PERS_2"] = () =>
            {
                _prox.SET_PS_PERS(RegisterTable.PS_CONF1.High.PS_PERS.PS_PERS_2);
            };
            _actions["PS_PERS_3"] = () =>
            {
                _prox.SET_PS_PERS(RegisterTable.PS_CONF1.High.PS_PERS.PS_PERS_3);
            };
            _actions["PS_PERS_4"] = () =>
            {
                _prox.SET_PS_PERS(RegisterTable.PS_CONF1.High.PS_PERS.PS_PERS_4);
            };

            // PS Smart Persistence Commands
            _actions["PS_SMART_PERS_DIS"] = () =>
            {
                _prox.SET_PS_SMART_PERS(RegisterTable.PS_CONF1.High.PS_SMART_PERS.PS_SMART_PERS_DIS);
            };
            _actions["PS_SMART_PERS_EN"] = () =>
            {
                _prox.SET_PS_SMART_PERS(RegisterTable.PS_CONF1.High.PS_SMART_PERS.PS_SMART_PERS_EN);
            };

            // PS Sunlight Protection Commands
            _actions["PS_SP_INT_DIS"] = () =>
            {
                _prox.SET_PS_SP_INT(RegisterTable.PS_CONF1.High.PS_SP_INT.PS_SP_INT_DIS);
            };
            _actions["PS_SP_INT_EN"] = () =>
            {
                _prox.SET_PS_SP_INT(RegisterTable.PS_CONF1.High.PS_SP_INT.PS_SP_INT_EN);
            };

            // PS Start Command
            _actions["PS_START_INT_DIS"] = () =>
            {
                _prox.SET_PS_START_INT(RegisterTable.PS_CONF1.High.PS_START_INT.PS_START_INT_DIS);
            };
            _actions["PS_START_INT_EN"] = () =>
            {
                _prox.SET_PS_START_INT(RegisterTable.PS_CONF1.High.PS_START_INT.PS_START_INT_EN);
            };

            // These keys without the inner underscore call the same persistence setters as
            // PS_PERS_1 through PS_PERS_4, so both parameter spellings reach the sensor.
            _actions["PS_PERS1"] = () =>
            {
                _prox.SET_PS_PERS(RegisterTable.PS_CONF1.High.PS_PERS.PS_PERS_1);
            };
            _actions["PS_PERS2"] = () =>
            {
                _prox.SET_PS_PERS(RegisterTable.PS_CONF1.High.PS_PERS.PS_PERS_2);
            };
            _actions["PS_PERS3"] = () =>
            {
                _prox.SET_PS_PERS(RegisterTable.PS_CONF1.High.PS_PERS.PS_PERS_3);
            };
            _actions["PS_PERS4"] = () =>
            {
                _prox.SET_PS_PERS(RegisterTable.PS_CONF1.High.PS_PERS.PS_PERS_4);
            };

        }
        // Command for Toggle-like settings
        [RelayCommand]
        public override async void SettingSelected(object parameter)
        {
            // The method returns void, so this catch is the only place its exceptions, including
            // those from the awaited write, are handled.
            try
            {
                string parameterValue = parameter?.ToString();
                if (parameterValue is not null)
                {
                    // Parameters of the form NAME:ON or NAME:OFF are rewritten into a key; any
                    // parameter without a colon, such as PS_PERS_2, is looked up unchanged.
                    if (parameterValue.Contains(":")) // extracts Object and the corresponding ON/OFF state
                    {
                        string[] parameterSplit = parameterValue.Split(':');
                        // A parameter with more than one colon skips the rewrite and then fails
                        // the lookup, because no key contains a colon.
                        if (parameterSplit.Length == 2)
                        {
                            string param = parameterSplit[0];
                            string val = parameterSplit[1];
                            // Turning an interrupt mode OFF re-selects that same flag and returns
                            // without a sensor write, so the option group never ends up with
                            // nothing selected.
                            if (val == "OFF" && (param == "PS_INT" || param == "HIGH_LOW" || param == "FIRST_HIGH" || param == "TRIGGER_HIGH")){
                            if (param == "PS_INT"){IsPSINTSelected = true;}
                            else if (param == "HIGH_LOW"){IsLogicINTSelected = true;}
                            else if (param == "FIRST_HIGH"){IsFirsthighINTSelected = true;}
                            else if (param == "TRIGGER_HIGH"){IsTrigHighINTSelected = true;}
                            return;
                            }

                            // For example, PS_SP_INT:ON becomes PS_SP_INT_EN. Any value other than
                            // ON gives _DIS, so PS_SP_INT:off becomes PS_SP_INT_DIS.
                            parameterValue = val == "ON" ? $"{param}_EN" : $"{param}_DIS";
                            // Turning on one interrupt mode clears the other three flags. PS_INT
                            // also clears IsPers1Selected, while the other three modes set it.
                            if (param == "PS_INT" && val == "ON"){
                                IsPSINTSelected = true;
                                IsLogicINTSelected = false;
                                IsFirsthighINTSelected = false;
                                IsTrigHighINTSelected = false;
                                IsPers1Selected = false;}
                            else if (param == "HIGH_LOW" && val == "ON"){
                                IsPSINTSelected = false;
                                IsLogicINTSelected = true;
                                IsFirsthighINTSelected = false;
                                IsTrigHighINTSelected = false;
                                IsPers1Selected = true;}
                            else if (param == "FIRST_HIGH" && val == "ON"){
                                IsPSINTSelected = false;
                                IsLogicINTSelected = false;
                                IsFirsthighINTSelected = true;
                                IsTrigHighINTSelected = false;
                                IsPers1Selected = true;}
                            else if (param == "TRIGGER_HIGH" && val == "ON"){
                                IsPSINTSelected = false;
                                IsLogicINTSelected = false;
                                IsFirsthighINTSelected = false;
                                IsTrigHighINTSelected = true;
                                IsPers1Selected = true;}
                        }
                    }

                    // The lookup runs after the flag updates, so the flags have already changed
                    // when an unknown key raises the error.
                    if (_actions.TryGetValue(parameterValue, out var action))
                    {
                        // Offload blocking sensor call
                        await Task.Run(() => action());
                    }
                    else
                    {
                        throw new ArgumentException($"Unknown setting key: {parameterValue}");
                    }
                }
                else
                {
                    throw new ArgumentException($"Invalid parameter: {parameter}");
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        [RelayCommand]
        private async Task EnterTHDLCancellation()
        {
            try
            {
                // The cast drops the fractional part, so 200.9 becomes 200; both values are read
                // because the message carries the pair.
                ushort thdlVal = (ushort)THDLCancellationValue;
                ushort thdhVal = (ushort)THDHCancellationValue;
                // The write runs in the background and is awaited, so the message follows a
                // finished write and a failed write reaches this catch instead.
                await Task.Run(() => _prox.SET_PS_THDL(thdlVal));
                // The message carries the high threshold from the current input, even though only
                // the low threshold was written.
                _messenger.Send(new ThresholdChangedMessage(thdlVal, thdhVal));
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show($"Error setting PS-THDL: {ex.Message}");
            }
        }

        [RelayCommand]
        private async Task EnterTHDHCancellation()
        {
            try
            {
                // Mirrors EnterTHDLCancellation with the roles swapped: only the high threshold is
                // written, but both current values are published afterwards.
                ushort thdlVal = (ushort)THDLCancellationValue;
                ushort thdhVal = (ushort)THDHCancellationValue;
                await Task.Run(() => _prox.SET_PS_THDH(thdhVal));
                _messenger.Send(new ThresholdChangedMessage(thdlVal, thdhVal));
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show($"Error setting PS-THDH: {ex.Message}");
            }
        }
    }
}
