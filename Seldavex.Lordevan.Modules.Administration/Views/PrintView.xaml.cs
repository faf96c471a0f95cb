/*
 * Code-behind whose constructor only builds the layout its XAML declares.
 */
namespace Seldavex.Lordevan.Modules.Administration.Views
{
    internal partial class PrintView
    {
        public PrintView()
        {
            InitializeComponent();
        }
    }
}
