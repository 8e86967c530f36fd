/*
 * Code-behind for the basic proximity view; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace VCNL36829UM.Proximity.Basic
{
    public partial class Basic_View : UserControl
    {
        public Basic_View()
        {
            InitializeComponent();
        }
    }
}
