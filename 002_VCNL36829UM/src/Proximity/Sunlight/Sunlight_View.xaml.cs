using System.Windows;
using System.Windows.Controls;

namespace VCNL36829UM.Proximity.Sunlight
{
    /// <summary>
    /// Sunlight_View.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class Sunlight_View : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the XAML layout and must run before named elements are used.
        /// </summary>
        public Sunlight_View()
        {
            InitializeComponent();
        }
    }
}
