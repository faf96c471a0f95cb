/*
 * Code-behind of the upload dialog's view; it only loads the XAML.
 */
using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.Dialog.Views
{
    public partial class UploadFileView : UserControl
    {
        public UploadFileView()
        {
            InitializeComponent();
        }
    }
}
