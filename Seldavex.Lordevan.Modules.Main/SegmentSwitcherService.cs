/*
 * Builds the list of segments the current account may open, and navigates the segment region to
 * the main view of the chosen one. The list is fixed when the service is constructed, from the
 * account verifier's permissions at that moment. Switch asks the verifier again on each call, so a
 * segment shown earlier can be refused later.
 */
using System.Collections.Generic;
using Seldavex.Lordevan.Modules.Administration;
using Seldavex.Lordevan.Modules.Configuration;
using Seldavex.Lordevan.Modules.Devices;
using Seldavex.Lordevan.Modules.Patients;
using Seldavex.Lordevan.Modules.Tests;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.Accounts;
using Seldavex.Lordevan.Utilities;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Main
{
	internal class SegmentSwitcherService
	{
		private readonly IRegionManager regionManager;
		private readonly IAccountVerifierService accountPermissionService;

		public SegmentSwitcherService(IRegionManager regionManager, IAccountVerifierService accountPermissionService)
		{
			this.regionManager = regionManager;
			this.accountPermissionService = accountPermissionService;

			// Patients is offered to every account; the others follow in a fixed order, so an
			// account allowed only to create patients gets Patients then ImportPatients.
			AvailableSegments = new List<Segment> { Segment.Patients };

			if(accountPermissionService.CanAccessTestsSegment)
			{
				// One permission unlocks both test segments, and Switch gates UnassignedTests on
				// the same check.
				AvailableSegments.Add(Segment.Tests);
				AvailableSegments.Add(Segment.UnassignedTests);
			}

			if(accountPermissionService.CanCreatePatient)
			{
				AvailableSegments.Add(Segment.ImportPatients);
			}

			if(accountPermissionService.CanAccessConfigurationSegment)
			{
				AvailableSegments.Add(Segment.Configuration);
			}

			if(accountPermissionService.CanAccessDevicesSegment)
			{
				AvailableSegments.Add(Segment.Devices);
			}

			if(accountPermissionService.CanAccessAdministrationSegment)
			{
				AvailableSegments.Add(Segment.Administration);
			}
		}

		public IList<Segment> AvailableSegments { get; }

		/// <summary>
		/// A segment the account may not open, or one without a case here, causes no navigation and
		/// no error.
		/// </summary>
		public void Switch(Segment segment)
		{
			switch(segment)
			{
				// Patients has no permission check, matching its place in every account's list.
				case Segment.Patients:
					regionManager.RequestNavigate(RegionNames.SegmentRegion, Patients.Module.MainView, NavigationGuard.EnsureNavigation);
					break;
				case Segment.Configuration:
					if(accountPermissionService.CanAccessConfigurationSegment)
					{
						regionManager.RequestNavigate(RegionNames.SegmentRegion, Configuration.Module.MainView, NavigationGuard.EnsureNavigation);
					}
					break;
				case Segment.Tests:
					if(accountPermissionService.CanAccessTestsSegment)
					{
						regionManager.RequestNavigate(RegionNames.SegmentRegion, Tests.Module.MainView, NavigationGuard.EnsureNavigation);
					}
					break;
				case Segment.ImportPatients:
					if(accountPermissionService.CanCreatePatient)
					{
						regionManager.RequestNavigate(RegionNames.SegmentRegion, Patients.Module.ImportPatientsView, NavigationGuard.EnsureNavigation);
					}
					break;
				case Segment.Devices:
					if(accountPermissionService.CanAccessDevicesSegment)
					{
						regionManager.RequestNavigate(RegionNames.SegmentRegion, Devices.Module.MainView, NavigationGuard.EnsureNavigation);
					}
					break;
				case Segment.Administration:
					if(accountPermissionService.CanAccessAdministrationSegment)
					{
						regionManager.RequestNavigate(RegionNames.SegmentRegion, Administration.Module.MainView, NavigationGuard.EnsureNavigation);
					}
					break;
				case Segment.UnassignedTests:
					if(accountPermissionService.CanAccessTestsSegment)
					{
						// This segment's view belongs to the patients module, not the tests
						// module.
						regionManager.RequestNavigate(RegionNames.SegmentRegion, Patients.Module.UnassignedTestsView, NavigationGuard.EnsureNavigation);
					}
					break;
			}
		}
	}
}
