using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.Main.Views
{
    /// <summary>
    /// Interaction logic for FeedbackView.xaml
    /// </summary>
    internal partial class FeedbackView : UserControl
    {
        public FeedbackView()
        {
            // Loads the layout from FeedbackView.xaml; named elements stay null until this
            // returns.
            InitializeComponent();
        }
    }
}
