/*
 * Code-behind for the interrupt panel: edits to the low and high threshold spinners each run the
 * matching cancellation command on the bound Interrupt_ViewModel, and typed input is filtered to
 * digits. If the DataContext is not that view model, a spinner change does nothing.
 */
using HandyControl.Data;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VCNL36829UM.Proximity.Interrupt
{
    public partial class Interrupt_View : UserControl
    {
        public Interrupt_View()
        {
            InitializeComponent();
        }
        private void THDLNumericUpDown_ValueChanged(object sender, FunctionEventArgs<double> e)
        {
            // Trigger cancellation logic when value changes
            if (this.DataContext is Interrupt_ViewModel viewModel)
            {
                // Execute is called directly, so CanExecute is not consulted first.
                viewModel.EnterTHDLCancellationCommand.Execute(null);
            }
        }
        private void THDHNumericUpDown_ValueChanged(object sender, FunctionEventArgs<double> e)
        {
            // Trigger cancellation logic when value changes
            if (this.DataContext is Interrupt_ViewModel viewModel)
            {
                viewModel.EnterTHDHCancellationCommand.Execute(null);
            }
        }

        /// <summary>
        /// Setting Handled stops the rejected text from reaching the control.
        /// </summary>
        private void NumericOnly_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only allow non-negative integers (no minus sign, no decimal)
            e.Handled = !IsTextAllowed(e.Text);
        }
        /// <summary>
        /// The whole chunk must be one or more digits: "12" passes, while "-", "1.5" and an empty
        /// string fail.
        /// </summary>
        private static bool IsTextAllowed(string text)
        {
            // Allow only digits (0-9)
            return Regex.IsMatch(text, "^[0-9]+$");
        }
    }
}
