/*
 * Code-behind for the cancellation control. A change in the numeric up-down asks the view model to
 * enter the cancellation value, and typed text is filtered so that only digits reach the input.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using HandyControl.Data;
using VCNL36829UM.Proximity.Cancellation;
using VCNL36829UM.Proximity.Emitter;

namespace VCNL36829UM.Proximity.Cancellation
{
    /// <summary>
    /// Interaction logic for Cancellation_View.xaml
    /// </summary>
    public partial class Cancellation_View : System.Windows.Controls.UserControl
    {
        public Cancellation_View()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This does nothing when the DataContext is not a Cancellation_ViewModel, for example
        /// before the binding is set. The command runs with no parameter.
        /// </summary>
        private void NumericUpDown_ValueChanged(object sender, FunctionEventArgs<double> e)
        {
            if (DataContext is Cancellation_ViewModel vm)
            {
                vm.EnterCancellationCommand.Execute(null);
            }
        }
        private void NumericOnly_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true drops the typed text, so a minus sign or a decimal point
            // never reaches the box.
            e.Handled = !IsTextAllowed(e.Text);
        }

        /// <summary>
        /// The + needs at least one character, so empty text is rejected as well.
        /// </summary>
        private static  bool IsTextAllowed(string text)
        {
            // Regex: only digits (0–9)
            return Regex.IsMatch(text, "^[0-9]+$");
        }
    }
}
