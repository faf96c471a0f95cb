/*
 * Code-behind whose constructor only builds the layout its XAML declares.
 */
namespace Seldavex.Lordevan.Modules.Administration.Views
{
    internal partial class PatientDetailFieldsView
    {
        public PatientDetailFieldsView()
        {
            InitializeComponent();
        }
    }
}
