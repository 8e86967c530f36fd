/*
 * Maps sunlight-cancellation settings from the UI onto sensor register writes. ConfigureActions
 * fills the base class's _actions table with keyed delegates that call the sensor. SettingSelected
 * turns a command parameter into one of those keys, updates the level flags first, and then runs
 * the delegate off the UI thread. Unknown keys and null parameters are reported in a message box.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MaterialDesignThemes.Wpf;
using SkiaSharp;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Bratalia.Demo.Core.Navigation;
using Bratalia.Demo.Core.Products.Base;

namespace VCNL36829UM.Proximity.Sunlight
{
    public partial class Sunlight_ViewModel : ViewModelBase
    {
        private readonly ProxSensor _prox;
        [ObservableProperty]
        private bool _isSelected = true;
        [ObservableProperty]
        private bool _isLevel1Selected = true;
        [ObservableProperty]
        private bool _isLevel2Selected;
        [ObservableProperty]
        private bool _isLevel3Selected;
        [ObservableProperty]
        private bool _isLevel4Selected;



        public Sunlight_ViewModel(ProxSensor prox)
        {
            _prox = prox ?? throw new ArgumentNullException(nameof(prox));

            // 액션 설정
            ConfigureActions();

        }
        protected override void ConfigureActions()
        {
            // The base table is cleared first, so calling this again rebuilds the entries instead
            // of duplicating them.
            _actions.Clear();

            if (_prox == null)
                return;

            _actions["PS_SC_EN"] = () => _prox.SET_PS_SC(RegisterTable.PS_CONF4.High.PS_SC.PS_SC_EN);
            _actions["PS_SC_DIS"] = () => _prox.SET_PS_SC(RegisterTable.PS_CONF4.High.PS_SC.PS_SC_DIS);
            _actions["LEVEL1"] = () => _prox.SET_PS_SC_LEVEL(RegisterTable.PS_CONF4.High.PS_SC_LEVEL.PS_SC_LEVEL1);
            _actions["LEVEL2"] = () => _prox.SET_PS_SC_LEVEL(RegisterTable.PS_CONF4.High.PS_SC_LEVEL.PS_SC_LEVEL2);
            _actions["LEVEL3"] = () => _prox.SET_PS_SC_LEVEL(RegisterTable.PS_CONF4.High.PS_SC_LEVEL.PS_SC_LEVEL3);
            _actions["LEVEL4"] = () => _prox.SET_PS_SC_LEVEL(RegisterTable.PS_CONF4.High.PS_SC_LEVEL.PS_SC_LEVEL4);
        }

        [RelayCommand]
        public override async void SettingSelected(object parameter)
        {
            try
            {
                string stringParameter = parameter?.ToString();
                if (stringParameter != null)
                {
                    // A parameter without a colon, such as "LEVEL3", is used directly as the
                    // lookup key.
                    string actionKey = stringParameter;

                    if (stringParameter.Contains(":"))
                    {
                        var parts = stringParameter.Split(':');
                        if (parts.Length == 2)
                        {
                            string parameterName = parts[0];    // "PS_SC", etc.
                            string stateValue = parts[1];       // "ON" or "OFF"

                            // Enabling only selects level 1 in the UI. Any level already selected
                            // is not cleared here.
                            if (parameterName == "PS_SC" && stateValue == "ON")
                            {
                                IsLevel1Selected = true;
                            }
                            else if (parameterName == "PS_SC" && stateValue == "OFF")
                            {
                                IsLevel1Selected = false;
                                IsLevel2Selected = false;
                                IsLevel3Selected = false;
                                IsLevel4Selected = false;
                            }
                            // Any state other than "ON" maps to the _DIS key. For example,
                            // "PS_SC:ON" becomes "PS_SC_EN" and "PS_SC:OFF" becomes "PS_SC_DIS". A
                            // different name, such as "X:ON", becomes "X_EN", which has no entry
                            // and throws below.
                            actionKey = stateValue == "ON" ? $"{parameterName}_EN" : $"{parameterName}_DIS";
                        }
                    }

                    // The level flags above are already changed before this lookup, so a failed
                    // lookup or a failing sensor call leaves them as set.
                    if (_actions.TryGetValue(actionKey, out var action))
                    {
                        // 비동기 실행 (UI 블로킹 방지)
                        await Task.Run(() =>
                        {
                            // The delegate runs on a thread-pool thread, and awaiting it brings
                            // its exceptions back into this try block. The method is async void,
                            // so this catch is the only place they are handled.
                            action();
                        });
                    }
                    else
                    {
                        throw new ArgumentException($"Unknown setting key: {actionKey}");
                    }
                }
                else
                {
                    throw new ArgumentException($"Invalid parameter: {parameter}");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"{ex.Message}");
            }
        }
    }
}
