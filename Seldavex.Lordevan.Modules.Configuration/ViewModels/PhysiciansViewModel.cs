/*
 * Physician list editor: the shared code/text editor bound to its defaulting service, so restore
 * defaults is available.
 */
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Utilities;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Configuration.ViewModels
{
	internal class PhysiciansViewModel : CodeTextBaseViewModel<PhysicianDescription>
	{
		public PhysiciansViewModel(DefaultingListService<PhysicianDescription> listService)
			: base(ViewNames.PhysiciansView, listService)
		{
		}
	}
}
