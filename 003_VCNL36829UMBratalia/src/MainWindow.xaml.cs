using System.Windows;

namespace VCNL36829UM_Bratalia;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow()
    {
        // Loads the XAML-defined layout; without this call the window stays empty.
        InitializeComponent();
    }
}
