using System.Windows.Controls;

namespace VCNL36829UM.Proximity.Detector
{
    /// <summary>
    /// Interaction logic for Detector_View.xaml
    /// </summary>
    public partial class Detector_View : UserControl
    {
        /// <summary>
        /// Markup-only panel; all of its behaviour comes from the bound view model.
        /// </summary>
        public Detector_View()
        {
            InitializeComponent();
        }
    }
}
