/*
 * Race list editor: the shared code/text editor on its defaulting service, so restore defaults
 * works.
 */
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Utilities;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Configuration.ViewModels
{
	internal class RacesViewModel : CodeTextBaseViewModel<RaceDescription>
	{
		public RacesViewModel(DefaultingListService<RaceDescription> listService)
			: base(ViewNames.RacesView, listService)
		{
		}
	}
}
