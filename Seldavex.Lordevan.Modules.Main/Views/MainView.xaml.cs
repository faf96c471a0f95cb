/*
 * Attaches the injected region manager to the drawer, segment and device communication hosts after
 * the markup loads, so their regions register with it.
 */
using System.Windows.Controls;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Main.Views
{
	internal partial class MainView : UserControl
	{
		public MainView(IRegionManager regionManager)
		{
			InitializeComponent();

			RegionManager.SetRegionManager(DrawerContent, regionManager);
			RegionManager.SetRegionManager(SegmentContent, regionManager);
			RegionManager.SetRegionManager(DeviceCommunicationContent, regionManager);
		}
	}
}
