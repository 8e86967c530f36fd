using System.Windows.Controls;

namespace VCNL36829UM.Proximity.TabControl;

/// <summary>
/// Minimal code-behind for MVVM
/// </summary>
public partial class ProximityTab_View : UserControl
{
    /// <summary>
    /// Bindings come from the view model set as DataContext.
    /// </summary>
    public ProximityTab_View()
    {
        InitializeComponent();
    }
}
