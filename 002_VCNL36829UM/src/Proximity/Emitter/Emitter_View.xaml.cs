using System.Windows;
using System.Windows.Controls;

namespace VCNL36829UM.Proximity.Emitter
{
    /// <summary>
    /// Interaction logic for Emitter_View.xaml
    /// </summary>
    public partial class Emitter_View : UserControl
    {
        /// <summary>
        /// Declared alongside _instanceId but never assigned or read by this constructor.
        /// </summary>
        private static int _instanceCount;
        private readonly int _instanceId;
        public Emitter_View()
        {
            InitializeComponent();
        }
    }
}
