using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Prism.Mvvm;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.Atlas.Extensions;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.EditMode;

namespace Seldavex.Lordevan.Services.Patients
{
    /// <summary>
    /// The patient selected in the list and the copy of it being edited. Changes are made on the
    /// editing copy and stored only by SaveChangesAsync.
    /// </summary>
    public class PatientRecordService : BindableBase
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(PatientRecord));

        private readonly IPatientDataStore patientDataStore;
        private readonly IPatientListService patientListService;

        private IPatientOverview selectedOverview;
        private PatientRecord selectedPatientRecord;
        private PatientRecord editingPatientRecord;
        private bool isEditing;
        private int selectRequest;

        public PatientRecordService(IPatientDataStore patientDataStore, IPatientListService patientListService)
        {
            this.patientDataStore = patientDataStore;
            this.patientListService = patientListService;
        }

        /// <summary>
        /// Selecting an overview reads its record; null leaves the patient, ending an edit.
        /// </summary>
        public IPatientOverview SelectedOverview
        {
            get => selectedOverview;
            set
            {
                if (value != null && value.Id != SelectedPatientRecord?.Id)
                {
                    EndEdit();
                    SelectedPatientRecord = patientDataStore.Read(value.Id);
                }
                else if (value == null)
                {
                    EndEdit();
                    SelectedPatientRecord = null;
                }

                SetProperty(ref selectedOverview, value);
            }
        }

        public PatientRecord SelectedPatientRecord
        {
            get => selectedPatientRecord;
            private set
            {
                selectRequest++;
                SetProperty(ref selectedPatientRecord, value);
            }
        }

        public PatientRecord EditingPatientRecord
        {
            get => editingPatientRecord;
            private set => SetProperty(ref editingPatientRecord, value);
        }

        public bool IsEditing
        {
            get => isEditing;
            private set
            {
                EditModeService.Instance.IsEditing = value;
                SetProperty(ref isEditing, value);
            }
        }

        /// <summary>
        /// Reads the patient again and selects it; the list entry is selected when the patient is
        /// listed. An edit of another patient ends. A patient chosen, left or selected again while
        /// it reads wins.
        /// </summary>
        public async Task SelectPatientAsync(int id)
        {
            var request = ++selectRequest;
            var patientRecord = await Task.Run(() => patientDataStore.Read(id));
            if (request != selectRequest)
            {
                return;
            }

            if (id != SelectedPatientRecord?.Id)
            {
                EndEdit();
            }

            if (patientListService.PatientOverviews.All(overview => overview.Id != id))
            {
                await patientListService.UpdatePatientsAsync();
            }

            SelectedPatientRecord = patientRecord;
            selectedOverview = patientListService.PatientOverviews.FirstOrDefault(overview => overview.Id == id) ?? patientRecord;
            RaisePropertyChanged(nameof(SelectedOverview));
        }

        public async Task SelectAndEditPatientAsync(int id, bool highlightMissingFieldValue)
        {
            await SelectPatientAsync(id);
            EditModeService.Instance.HighlightMissingFieldValue = highlightMissingFieldValue;
            EditSelectedPatient();
        }

        /// <summary>
        /// Starts editing a copy of the selected patient. IsEditing changes before the editing
        /// record, so its observers already know the edit mode.
        /// </summary>
        public void EditSelectedPatient()
        {
            if (SelectedPatientRecord == null)
            {
                return;
            }

            using (var stream = new MemoryStream())
            {
                Serializer.Serialize(stream, SelectedPatientRecord);
                stream.Position = 0;
                IsEditing = true;
                EditingPatientRecord = (PatientRecord)Serializer.Deserialize(stream);
            }
        }

        public void CancelEdit()
        {
            EndEdit();
        }

        /// <summary>
        /// The editing record is stored as it stands and read back as the selected patient. With
        /// errors the edit goes on, so the missing fields can be filled and saved again; otherwise
        /// the edit ends.
        /// </summary>
        public async Task SaveChangesAsync(bool hasErrors)
        {
            if (EditingPatientRecord == null)
            {
                return;
            }

            var patientRecord = EditingPatientRecord;
            var storedRecord = await Task.Run(() =>
            {
                patientDataStore.Update(patientRecord, false);
                return patientDataStore.Read(patientRecord.Id);
            });

            if (!hasErrors)
            {
                EndEdit();
            }

            SelectedPatientRecord = storedRecord;
            await patientListService.UpdatePatientsAsync();
        }

        public async Task DeleteSelectedPatientAsync()
        {
            if (SelectedPatientRecord == null)
            {
                return;
            }

            var id = SelectedPatientRecord.Id;
            await Task.Run(() => patientDataStore.Delete(id));
            SelectedOverview = null;
            await patientListService.UpdatePatientsAsync();
        }

        /// <summary>
        /// The ID is taken only when the store accepts it for the editing patient.
        /// </summary>
        public PatientIdUpdateStatus SetEditingPatientPatientId(string patientId)
        {
            var status = patientDataStore.ValidateNewPatientId(EditingPatientRecord, patientId);
            if (status == PatientIdUpdateStatus.Ok && EditingPatientRecord != null)
            {
                EditingPatientRecord.PatientId = patientId;
            }

            return status;
        }

        /// <summary>
        /// The date part is taken. A record's birth date cannot be empty, so null is returned
        /// without a change.
        /// </summary>
        public DateTime? SetEditingPatientBirthDate(DateTime? birthDate)
        {
            if (EditingPatientRecord != null && birthDate.HasValue)
            {
                EditingPatientRecord.BirthDate = birthDate.Value.Date;
                return EditingPatientRecord.BirthDate;
            }

            return birthDate;
        }

        public DateTime? SetEditingPatientExpectedBirthDate(DateTime? expectedBirthDate)
        {
            return EditingPatientRecord == null ? expectedBirthDate : EditingPatientRecord.AdditionalInformation.ExpectedBirthDate = expectedBirthDate?.Date;
        }

        /// <summary>
        /// Kept as hours and minutes, so the returned time has no seconds.
        /// </summary>
        public DateTime? SetEditingPatientTimeOfBirth(DateTime? timeOfBirth)
        {
            if (EditingPatientRecord != null)
            {
                EditingPatientRecord.TimeOfBirth = timeOfBirth.ToTime();
                return EditingPatientRecord.TimeOfBirth.FromTimeToDateTime();
            }

            return timeOfBirth;
        }

        public DateTime? SetEditingPatientMothersBirthDate(DateTime? mothersBirthDate)
        {
            return EditingPatientRecord == null ? mothersBirthDate : EditingPatientRecord.AdditionalInformation.MothersBirthDate = mothersBirthDate?.Date;
        }

        private void EndEdit()
        {
            EditModeService.Instance.HighlightMissingFieldValue = false;
            IsEditing = false;
            EditingPatientRecord = null;
        }
    }
}
