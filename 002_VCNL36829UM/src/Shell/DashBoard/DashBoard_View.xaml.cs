using System.Windows.Controls;

namespace VCNL36829UM.Shell.DashBoard
{
    /// <summary>
    /// Interaction logic for DashBoard_View.xaml
    /// </summary>
    public partial class DashBoard_View : UserControl
    {
        public DashBoard_View()
        {
            // Builds the Start and Clear buttons defined in the XAML.
            InitializeComponent();
        }
    }
}
