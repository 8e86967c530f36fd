/*
 * Export dialog window whose second constructor loads the XAML, then sets the given view model as
 * DataContext.
 */
namespace Bratalia.Demo.UI.DataExport;

/// <summary>
/// Interaction logic for Export_View.xaml
/// </summary>
public partial class Export_View : System.Windows.Window
{
    public Export_View()
    {
        InitializeComponent();
    }

    public Export_View(Export_ViewModel viewModel) : this()
    {
        this.DataContext = viewModel;
    }
}
