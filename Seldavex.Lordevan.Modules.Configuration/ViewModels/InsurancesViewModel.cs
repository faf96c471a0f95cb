/*
 * Insurance list editor: the shared code/text editor bound to its defaulting service, so restore
 * defaults is available.
 */
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Utilities;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Configuration.ViewModels
{
	internal class InsurancesViewModel : CodeTextBaseViewModel<InsuranceDescription>
	{
		public InsurancesViewModel(DefaultingListService<InsuranceDescription> listService)
			: base(ViewNames.InsurancesView, listService)
		{
		}
	}
}
