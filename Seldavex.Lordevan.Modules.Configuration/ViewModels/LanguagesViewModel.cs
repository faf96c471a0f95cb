/*
 * Language list editor: the shared code/text editor bound to its defaulting service, so restore
 * defaults works.
 */
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Utilities;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Configuration.ViewModels
{
	internal class LanguagesViewModel : CodeTextBaseViewModel<LanguageDescription>
	{
		public LanguagesViewModel(DefaultingListService<LanguageDescription> listService)
			: base(ViewNames.LanguagesView, listService)
		{
		}
	}
}
