/*
 * Code-behind that pushes numeric control changes straight to the view model's set commands and
 * blocks non-digit typing in numeric inputs.
 */
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace VCNL36829UM.Proximity.MeasurementRate
{
    /// <summary>
    /// MeasurementRate_View.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MeasurementRate_View : UserControl
    {
        public MeasurementRate_View()
        {
            InitializeComponent();
        }
 
        /// <summary>
        /// Any change to this control runs the command with a null parameter, so the command must
        /// read the new value from its bound property.
        /// </summary>
        private void NumericUpDown_ValueChanged(object sender, HandyControl.Data.FunctionEventArgs<double> e)
        {
            if (DataContext is MeasurementRate_ViewModel viewModel)
            {
                viewModel.SetPSWaitCommand.Execute(null);
            }
        }

        private void ReadingInterval_ValueChanged(object sender, HandyControl.Data.FunctionEventArgs<double> e)
        {
            if (DataContext is MeasurementRate_ViewModel viewModel)
            {
                viewModel.SetReadingIntervalCommand.Execute(null);
            }
        }

        /// <summary>
        /// Marking the event handled drops the typed text, so minus signs, decimal points and
        /// spaces never reach the box.
        /// </summary>
        private void NumericOnly_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
        }

        /// <summary>
        /// Requires one or more digits, so an empty string is also rejected.
        /// </summary>
        private static bool IsTextAllowed(string text)
        {
            return Regex.IsMatch(text, "^[0-9]+$");
        }
    }
}
