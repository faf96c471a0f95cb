/*
 * Shows the print screen by asking Prism's region manager to navigate the root region to the print
 * view.
 */
using Seldavex.Lordevan.PrintDialogInterface;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Main
{
	internal class PrintDialogPresenter : IPrintDialogPresenter
	{
		private readonly IRegionManager regionManager;

		public PrintDialogPresenter(IRegionManager regionManager)
		{
			this.regionManager = regionManager;
		}

		public void ShowDialog()
		{
			regionManager.RequestNavigate(RegionNames.RootRegion, ViewNames.PrintView);
		}
	}
}
