using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.Main.Views
{
    /// <summary>
    /// Interaction logic for InitializingView.xaml
    /// </summary>
    internal partial class InitializingView : UserControl
    {
        public InitializingView()
        {
            // Builds the start-up screen from markup; nothing named exists before this call.
            InitializeComponent();
        }
    }
}
