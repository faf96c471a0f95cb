using System;
using System.Collections.Generic;
using System.Linq;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.Device;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Services.Patients
{
    /// <summary>
    /// The fields of the patient details screen in four groups: basic, detailed, mother and
    /// alternate contact information. A field missing from the stored list is added visible and
    /// optional.
    /// </summary>
    public class PatientDetailFieldListService : ListService<PatientDetailField>
    {
        private static readonly PatientDetailFieldEnum[] BasicFields =
        {
            PatientDetailFieldEnum.PatientId, PatientDetailFieldEnum.LastName, PatientDetailFieldEnum.FirstName,
            PatientDetailFieldEnum.BirthDate, PatientDetailFieldEnum.Gender, PatientDetailFieldEnum.HasScreeningConsent,
            PatientDetailFieldEnum.HasTrackingConsent, PatientDetailFieldEnum.TrackingId
        };

        /// <summary>
        /// Always asked for when a patient is created, whatever the device's fields.
        /// </summary>
        private static readonly PatientDetailFieldEnum[] CreateFields =
        {
            PatientDetailFieldEnum.PatientId, PatientDetailFieldEnum.BirthDate, PatientDetailFieldEnum.Gender
        };

        private readonly PatientFieldListService patientFieldListService;

        public PatientDetailFieldListService(IPersistent<List<PatientDetailField>> persistent, PatientFieldListService patientFieldListService)
            : base(persistent)
        {
            this.patientFieldListService = patientFieldListService;
            foreach (PatientDetailFieldEnum field in Enum.GetValues(typeof(PatientDetailFieldEnum)))
            {
                if (Items.All(item => item.Field != field))
                {
                    Items.Add(new PatientDetailField { Field = field, IsVisible = true });
                }
            }
        }

        public IEnumerable<PatientDetailField> BasicInformationFields => Sorted(item => BasicFields.Contains(item.Field));

        public IEnumerable<PatientDetailField> DetailedInformationFields =>
            Sorted(item => !BasicFields.Contains(item.Field) && !IsMotherField(item.Field) && !IsAlternateContactField(item.Field));

        public IEnumerable<PatientDetailField> MotherInformationFields => Sorted(item => IsMotherField(item.Field));

        public IEnumerable<PatientDetailField> AlternateContactInformationFields => Sorted(item => IsAlternateContactField(item.Field));

        /// <summary>
        /// Whether the detailed section shows anything besides the risk factors, which have a
        /// section of their own.
        /// </summary>
        public bool AreNotesVisible => DetailedInformationFields.Any(item => item.IsVisible
            && item.Field != PatientDetailFieldEnum.RiskFactors && item.Field != PatientDetailFieldEnum.OtherRiskFactor);

        public bool AreRiskFactorsVisible => IsVisible(PatientDetailFieldEnum.RiskFactors);

        public bool IsOtherRiskFactorVisible => IsVisible(PatientDetailFieldEnum.OtherRiskFactor);

        public bool AreMotherInformationVisible => MotherInformationFields.Any(item => item.IsVisible);

        public bool AreAlternateContactInformationVisible => AlternateContactInformationFields.Any(item => item.IsVisible);

        public bool IsVisible(PatientDetailFieldEnum field) => Items.Any(item => item.Field == field && item.IsVisible);

        public bool IsMandatory(PatientDetailFieldEnum field) => Items.Any(item => item.Field == field && item.IsMandatory);

        /// <summary>
        /// True when a mandatory field is not asked for when a patient is created (the create
        /// dialog asks for ID, birth date, gender and the device's visible patient fields), so a
        /// new patient has to be completed in the details screen.
        /// </summary>
        public bool AreDetailFieldsMandatory()
        {
            return Items.Any(item => item.IsMandatory && !CreateFields.Contains(item.Field)
                && !(Enum.TryParse(item.Field.ToString(), out PatientFieldEnum patientField) && patientFieldListService.IsVisible(patientField)));
        }

        public PatientDetailFieldDefaultValueFlags GetDefaultValueStrategy(PatientDetailFieldEnum field)
        {
            return Items.FirstOrDefault(item => item.Field == field)?.DefaultValueStrategy ?? PatientDetailFieldDefaultValueFlags.Empty;
        }

        private static bool IsMotherField(PatientDetailFieldEnum field) => field.ToString().StartsWith("Mothers");

        private static bool IsAlternateContactField(PatientDetailFieldEnum field) => field.ToString().StartsWith("AlternateContact");

        private IEnumerable<PatientDetailField> Sorted(Func<PatientDetailField, bool> predicate) => Items.Where(predicate).OrderBy(item => item.Field).ToList();
    }
}
