/*
 * Code-behind of the generic dialog's view; it only loads the XAML.
 */
using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.Dialog.Views
{
    public partial class GenericDialogView : UserControl
    {
        public GenericDialogView()
        {
            InitializeComponent();
        }
    }
}
