using System.Linq;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.Services.Patients;

namespace Seldavex.Lordevan.Modules.Patients.Services
{
    /// <summary>
    /// Pins or unpins the patients ticked in the patient list; pinned patients lead the list.
    /// </summary>
    internal class PinningService : IPinningService
    {
        private readonly IPatientListService patientListService;
        private readonly IPatientDataStore patientDataStore;

        public PinningService(IPatientListService patientListService, IPatientDataStore patientDataStore)
        {
            this.patientListService = patientListService;
            this.patientDataStore = patientDataStore;
        }

        public void SetPinnedStateToSelectedPatients(bool pin)
        {
            var selectedIds = patientListService.PatientOverviews.Where(overview => overview.IsSelected).Select(overview => overview.Id).ToList();
            foreach (var patientRecord in selectedIds.Select(patientDataStore.Read).Where(record => record != null && record.IsPinned != pin))
            {
                patientRecord.IsPinned = pin;
                patientDataStore.Update(patientRecord, false);
            }

            // The list is read again so the pinned patients move to the top; the ticks stay.
            patientListService.UpdatePatientsAsync();
        }
    }
}
