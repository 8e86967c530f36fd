// Stand-in for the HandyControl package (not served here): only the members that the project's
// code and XAML use. Window is DemoWindow's base; NumericUpDown is a numeric text box whose
// Value binds two-way and raises ValueChanged.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using HandyControl.Data;

[assembly: XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Controls")]

namespace HandyControl.Data
{
    public class FunctionEventArgs<T> : RoutedEventArgs
    {
        public FunctionEventArgs(T info)
        {
            Info = info;
        }

        public T Info { get; }
    }
}

namespace HandyControl.Controls
{
    public class Window : System.Windows.Window
    {
    }

    /// <summary>
    /// Typed text reaches it through PreviewTextInput like any text box, so a view's digit filter
    /// applies; text that parses as a number becomes Value.
    /// </summary>
    public class NumericUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public event EventHandler<FunctionEventArgs<double>> ValueChanged;

        public NumericUpDown()
        {
            Text = "0";
        }

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (double.TryParse(Text, out var value) && value != Value)
            {
                Value = value;
            }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (NumericUpDown)d;
            var value = (double)e.NewValue;
            if (!double.TryParse(box.Text, out var shown) || shown != value)
            {
                box.Text = value.ToString();
            }
            // The bound source is updated first, so a handler that reads the view model sees the
            // new value.
            box.GetBindingExpression(ValueProperty)?.UpdateSource();
            box.ValueChanged?.Invoke(box, new FunctionEventArgs<double>(value));
        }
    }
}
