/*
 * Code-behind for the module's shell, which attaches the shared local region manager to its
 * ContentControl so that navigation through that manager targets regions inside this view.
 */
using Prism.Regions;
using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.DeviceCommunication.Views
{
    /// <summary>
    /// Interaction logic for ShellView.xaml
    /// </summary>
    internal partial class ShellView : UserControl
    {
        public ShellView(LocalRegionManager localRegionManager)
        {
            InitializeComponent();
            // This must follow InitializeComponent, which creates ContentControl.
            RegionManager.SetRegionManager(ContentControl, localRegionManager.RegionManager);
        }
    }
}
