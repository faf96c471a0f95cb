/*
 * Backs the print settings view, exposing the report configuration service for binding and two
 * commands that replace or remove the report logo. Loading asks the dialog presenter for a
 * graphics file, then hands the chosen path to the service.
 */
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Services.Print;
using Seldavex.Lordevan.Utilities;
using Prism.Commands;

namespace Seldavex.Lordevan.Modules.Administration.ViewModels
{
	internal class PrintViewModel : NavigationViewModelBase
	{
		private readonly IDialogPresenter dialogPresenter;

		public PrintViewModel(IReportConfigurationService reportConfigurationService, IDialogPresenter dialogPresenter)
		{
			this.dialogPresenter = dialogPresenter;
			ReportService = reportConfigurationService;

			LoadImageCommand = new DelegateCommand(LoadImage);
			DeleteImageCommand = new DelegateCommand(DeleteImage);
		}

		protected override string ViewName => ViewNames.PrintView;
		public IReportConfigurationService ReportService { get; }
		public DelegateCommand LoadImageCommand { get; }
		public DelegateCommand DeleteImageCommand { get; }

		private void DeleteImage()
		{
			ReportService.DeleteLogo();
		}

		private void LoadImage()
		{
			// The dialog takes the filter index by reference, so it must be a variable. It starts
			// at the first filter, and the value it is given back is not used.
			var filterIndex = 0;
			var imageFilePath = dialogPresenter.ShowOpenFileDialog(FileFormatProvider.GetFileFormatFilter(FileFormat.GraphicsFiles),
				ref filterIndex);

			// An empty or null path skips loading and leaves the current logo as it is.
			if (string.IsNullOrEmpty(imageFilePath))
			{
				return;
			}

			ReportService.LoadLogoFromFile(imageFilePath);
		}
	}
}
