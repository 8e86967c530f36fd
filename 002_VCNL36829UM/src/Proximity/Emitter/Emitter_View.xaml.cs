/*
 * Code-behind for a WPF user control whose constructor only loads the control's XAML-defined
 * layout through InitializeComponent, with no state or logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Bratalia.Demo.Core;
using System.Windows.Threading;
using System.Reactive;

using VCNL36829UM.Proximity.Cancellation;

namespace VCNL36829UM.Proximity.Emitter
{
    /// <summary>
    /// Interaction logic for Emitter_View.xaml
    /// </summary>
    public partial class Emitter_View : UserControl
    {
        public Emitter_View()
        {
            InitializeComponent();
        }
    }
}
