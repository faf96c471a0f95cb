using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.Main.Views
{
    /// <summary>
    /// Interaction logic for PrintView.xaml
    /// </summary>
    internal partial class PrintView : UserControl
    {
        public PrintView()
        {
            // Loads PrintView.xaml; constructor code that follows needs this call to run first.
            InitializeComponent();
        }
    }
}
