using System;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;
using Seldavex.Lordevan.Services.Print;
using Seldavex.Lordevan.Utilities;
using Prism.Commands;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Main.ViewModels
{
	internal class PrintViewModel : NavigationViewModelBase
	{
		/// <summary>
		/// The preview is laid out on Letter paper (8.5 x 11 inches in device-independent pixels);
		/// printing lays the document out again on the paper of the chosen printer.
		/// </summary>
		private static readonly Size PreviewPageSize = new Size(816, 1056);

		private static readonly Uri PreviewUri = new Uri("pack://print-preview.xps");

		private readonly IPrintingService printingService;
		private readonly IRegionManager regionManager;
		private IDocumentPaginatorSource preview;

		public PrintViewModel(IPrintingService printingService, IRegionManager regionManager)
		{
			this.printingService = printingService;
			this.regionManager = regionManager;

			PrintCommand = new DelegateCommand(Print);
			CloseCommand = new DelegateCommand(Close);
		}

		protected override string ViewName => ViewNames.PrintView;

		public PrintDocument Document => printingService.Document;

		public DelegateCommand PrintCommand { get; }

		public DelegateCommand CloseCommand { get; }

		/// <summary>
		/// The document's pages, as the printer gets them.
		/// </summary>
		public IDocumentPaginatorSource Preview
		{
			get => preview;
			private set => SetProperty(ref preview, value);
		}

		/// <summary>
		/// The document is laid out anew each time the view is shown, since its contents change
		/// between print requests.
		/// </summary>
		public override void OnNavigatedTo(NavigationContext navigationContext)
		{
			base.OnNavigatedTo(navigationContext);

			PackageStore.RemovePackage(PreviewUri);
			var package = Package.Open(new MemoryStream(), FileMode.Create, System.IO.FileAccess.ReadWrite);
			PackageStore.AddPackage(PreviewUri, package);
			var xpsDocument = new XpsDocument(package, CompressionOption.NotCompressed, PreviewUri.AbsoluteUri);
			XpsDocument.CreateXpsDocumentWriter(xpsDocument).Write(Document.CreatePaginator(PreviewPageSize));
			Preview = xpsDocument.GetFixedDocumentSequence();
		}

		private void Print()
		{
			if(Document.Print())
			{
				Close();
			}
		}

		private void Close()
		{
			regionManager.RequestNavigate(RegionNames.RootRegion, ViewNames.MainView, NavigationGuard.EnsureNavigation);
		}
	}
}
