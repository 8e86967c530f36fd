/*
 * Keeps two mutually exclusive slave-address toggles in step with the sensor's slave address. Each
 * flag change broadcasts the pair of flags on the messenger, and reading-status messages from
 * elsewhere enable or disable the toggle buttons. SettingSelected takes "name:state" strings from
 * the toggles and writes the matching address to the sensor. It also keeps at least one toggle
 * selected.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using MaterialDesignThemes.Wpf;
using System;
using System.Windows;
using Bratalia.Demo.Core.Messages;
using Bratalia.Demo.Core.Products.Base;

namespace VCNL36829UM.Proximity.SlaveAddress
{
    public partial class SlaveAddress_ViewModel : ViewModelBase, IRecipient<ReadingStatusChanged>
    {
        private readonly ProxSensor _prox;
        private readonly IMessenger _messenger;
        [ObservableProperty]
        private bool _is0x51Selected;
        [ObservableProperty]
        private bool _is0x60Selected = true;
        [ObservableProperty]
        private bool _isReadingData;
        [ObservableProperty]
        private bool _isToggleButtonEnable = true;

        public SlaveAddress_ViewModel(ProxSensor prox, IMessenger messenger)
        {
            _prox = prox ?? throw new ArgumentNullException(nameof(prox));
            _messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));

            // Activating the recipient registers it for ReadingStatusChanged, so Receive starts
            // getting messages from here on.
            IsActive = true;
        }

        /// <summary>
        /// Both change hooks send the same message, so "ON" (which sets both flags) sends two
        /// messages and the first carries an intermediate state.
        /// </summary>
        partial void OnIs0x60SelectedChanged(bool value)
        {
            SendSelectionChangedMessage();
        }
        partial void OnIs0x51SelectedChanged(bool value)
        {
            SendSelectionChangedMessage();
        }

        private void SendSelectionChangedMessage()
        {
            // The tuple order is (0x60 flag, 0x51 flag), and receivers must read it in that order.
            _messenger.Send(new SlaveAddressSelectChanged((Is0x60Selected, Is0x51Selected)));
        }

        /// <summary>
        /// IsReadingData is stored as the inverse of the message value, and the toggle enable state
        /// follows it. A message value of true gives false/false, and false gives true/true.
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

        [RelayCommand]
        public override void SettingSelected(object parameter)
        {
            try
            {
                string stringParameter = parameter?.ToString();
                if (stringParameter != null)
                {
                    // A non-null parameter with no colon, or with more than one colon, falls
                    // through and does nothing.
                    if (stringParameter.Contains(":"))
                    {
                        var parts = stringParameter.Split(':');
                        if (parts.Length == 2)
                        {
                            string parameterName = parts[0];
                            string stateValue = parts[1];

                            if (stateValue == "OFF")
                            {
                                // If turning a toggle off leaves neither flag set, the named flag
                                // is set again and the sensor is left unchanged. This way one
                                // address stays selected.
                                if (Is0x60Selected == false && Is0x51Selected == false)
                                {
                                    if (parameterName == "0x60")
                                    {
                                        Is0x60Selected = true;
                                    }
                                    else if (parameterName == "0x51")
                                    {
                                        Is0x51Selected = true;
                                    }
                                    return;
                                }

                                // When the other flag is still set, switching one address off
                                // writes the opposite address to the sensor. For example,
                                // "0x60:OFF" writes the 0x51 value.
                                if (parameterName == "0x60")
                                {
                                    _prox.SlaveAddress = (byte)RegisterTable.SLAVE_ADDRESS_STATE.SLAVE_ADDRESS_0X51;
                                }
                                else if (parameterName == "0x51")
                                {
                                    _prox.SlaveAddress = (byte)RegisterTable.SLAVE_ADDRESS_STATE.SLAVE_ADDRESS_0X60;
                                }
                            }
                            else if (stateValue == "ON")
                            {
                                // The named flag is raised before the other is cleared, so the two
                                // flags are never both false during the switch.
                                if (parameterName == "0x60")
                                {
                                    Is0x60Selected = true;
                                    Is0x51Selected = false;
                                    _prox.SlaveAddress = (byte)RegisterTable.SLAVE_ADDRESS_STATE.SLAVE_ADDRESS_0X60;
                                }
                                else if (parameterName == "0x51")
                                {
                                    Is0x51Selected = true;
                                    Is0x60Selected = false;
                                    _prox.SlaveAddress = (byte)RegisterTable.SLAVE_ADDRESS_STATE.SLAVE_ADDRESS_0X51;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A null parameter is the only input that throws, and the catch below shows it
                    // in a message box instead of letting it escape the command.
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
