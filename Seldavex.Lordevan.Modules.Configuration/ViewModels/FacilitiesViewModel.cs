/*
 * Facility list editor on the shared code/text editor with a plain list service, so it offers no
 * restore defaults; each new facility starts with home visit, inpatient and outpatient all set to
 * true.
 */
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Utilities;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Configuration.ViewModels
{
	internal class FacilitiesViewModel : CodeTextBaseViewModel<Facility>
	{
		public FacilitiesViewModel(ListService<Facility> listService)
			: base(ViewNames.FacilitiesView, listService)
		{
		}

		protected override void SaveNew()
		{
			listService.Items.Add(new Facility
			                       {
				                       Text = NewName,
				                       IsHomeVisit = true,
				                       IsInpatient = true,
				                       IsOutpatient = true
			                       });
			IsCreatingNew = false;
		}
	}
}
