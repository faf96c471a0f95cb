using System;
using System.Collections.Generic;
using System.Linq;
using Seldavex.Lordevan.DataModel;

namespace Seldavex.Lordevan.Services.Patients.Import
{
    /// <summary>
    /// Where each field of a merged patient comes from: the incoming (New) or the stored
    /// (Existing) record. Unknown marks a conflict still to be decided; None is a field no one
    /// decided on, which keeps the stored value.
    /// </summary>
    public enum MergeSource
    {
        None,
        New,
        Existing,
        Unknown
    }

    /// <summary>
    /// How an automatic merge settles conflicts in the fields outside name, gender and birth
    /// (those stay Unknown for the user or the caller to decide).
    /// </summary>
    public enum MergeStrategy
    {
        ExistingPatientWins
    }

    /// <summary>
    /// The answer to a merge conflict (Merge, Skip, KeepBoth to store the incoming patient beside
    /// the existing one, or Cancel to stop the import) and to a test that lacks data (SaveTest,
    /// SkipTest, Cancel).
    /// </summary>
    public enum ConflictResolution
    {
        Cancel,
        Skip,
        Merge,
        KeepBoth,
        SkipTest,
        SaveTest
    }

    public class MergedProperties
    {
        public MergeSource LastName { get; set; }
        public MergeSource FirstName { get; set; }
        public MergeSource Gender { get; set; }
        public MergeSource BirthDate { get; set; }
        public MergeSource TimeOfBirth { get; set; }
        public MergeSource Physician { get; set; }
        public MergeSource TrackingId { get; set; }
        public MergeSource NurseryType { get; set; }
        public MergeSource Insurance { get; set; }
        public MergeSource FirstNameOfMother { get; set; }
        public MergeSource LastNameOfMother { get; set; }
        public MergeSource BirthFacility { get; set; }
        public MergeSource ScreeningConsent { get; set; }
        public MergeSource TrackingConsent { get; set; }
        public MergeSource Ethnicity { get; set; }
        public MergeSource ReasonNotScreened { get; set; }
        public MergeSource ReasonNotScreenedCreateDate { get; set; }
        public MergeSource ReasonNotScreenedScreener { get; set; }
        public MergeSource ReasonNotScreenedFacility { get; set; }
        public MergeSource ReasonNotScreenedHospitalStatus { get; set; }
        public MergeSource ReasonNotScreenedScreeningStage { get; set; }
        public MergeSource IsAbrNotScreened { get; set; }
        public MergeSource IsDpoaeNotScreened { get; set; }
        public MergeSource IsTeoaeNotScreened { get; set; }
        public MergeSource IsReasonNotScreenedExported { get; set; }
        public MergeSource HTID { get; set; }
        public MergeSource FID { get; set; }
        public MergeSource Zip { get; set; }
        public MergeSource Phone { get; set; }

        /// <summary>
        /// The patient ID a record saved as a new patient gets.
        /// </summary>
        public string TargetPatientId { get; set; }

        public string OriginalPatientId { get; set; }
    }

    /// <summary>
    /// One stored patient an incoming record may be merged into, with the automatic merge result.
    /// A null ExistingPatientOverview means the record is saved as a new patient.
    /// </summary>
    public class MergedData
    {
        public MergedProperties MergedProperties { get; set; }

        public IPatientOverview ExistingPatientOverview { get; set; }
    }

    public class MergeConflictResolutionData
    {
        public ConflictResolution Resolution { get; set; }

        public MergedData MergedData { get; set; }
    }

    public class MissingDataResolutionData
    {
        public ConflictResolution Resolution { get; set; }

        public string Screener { get; set; }

        public string Facility { get; set; }
    }

    public static class MergeExtensions
    {
        /// <summary>
        /// The fields decided by the user; the others follow the merge strategy on a conflict.
        /// </summary>
        private static readonly string[] PatientFields = { "LastName", "FirstName", "Gender", "BirthDate", "TimeOfBirth" };

        /// <summary>
        /// The MergedProperties field and the AdditionalInformation property it stands for.
        /// </summary>
        private static readonly Dictionary<string, string> AdditionalFields = new Dictionary<string, string>
        {
            { "Physician", "PrimaryCareProvider" }, { "TrackingId", "TrackingId" }, { "NurseryType", "NurseryType" },
            { "Insurance", "Insurance" }, { "FirstNameOfMother", "MothersFirstName" }, { "LastNameOfMother", "MothersLastName" },
            { "BirthFacility", "BirthFacility" }, { "ScreeningConsent", "HasScreeningConsent" }, { "TrackingConsent", "HasTrackingConsent" },
            { "Ethnicity", "Ethnicity" }, { "ReasonNotScreened", "ReasonNotScreened" }, { "ReasonNotScreenedCreateDate", "ReasonNotScreenedCreateDate" },
            { "ReasonNotScreenedScreener", "ReasonNotScreenedScreener" }, { "ReasonNotScreenedFacility", "ReasonNotScreenedFacility" },
            { "ReasonNotScreenedHospitalStatus", "ReasonNotScreenedHospitalStatus" }, { "ReasonNotScreenedScreeningStage", "ReasonNotScreenedScreeningStage" },
            { "IsAbrNotScreened", "IsAbrNotScreened" }, { "IsDpoaeNotScreened", "IsDpoaeNotScreened" }, { "IsTeoaeNotScreened", "IsTeoaeNotScreened" },
            { "IsReasonNotScreenedExported", "IsReasonNotScreenedExported" }, { "HTID", "RegionalUniqueId" }, { "FID", "TrackingVariable1" },
            { "Zip", "ZipPostalCode" }, { "Phone", "PhoneNumber" }
        };

        /// <summary>
        /// Existing when both values are equal or only the existing one is set, New when only the
        /// new one is set, Unknown when they differ. Empty strings and default values count as
        /// not set.
        /// </summary>
        public static MergeSource DetermineSource<T>(this T newValue, T existingValue)
        {
            if (IsEmpty(newValue) || Equals(newValue, existingValue))
            {
                return MergeSource.Existing;
            }

            return IsEmpty(existingValue) ? MergeSource.New : MergeSource.Unknown;
        }

        public static bool AreAnyUnresolved(this MergedProperties mergedProperties)
            => PatientFields.Concat(AdditionalFields.Keys).Any(field => Source(mergedProperties, field) == MergeSource.Unknown);

        /// <summary>
        /// Compares this incoming record with a stored patient field by field.
        /// </summary>
        public static MergedProperties AutoMerge(this PatientRecord newRecord, IPatientOverview existing, MergeStrategy strategy)
        {
            var mergedProperties = new MergedProperties { TargetPatientId = newRecord.PatientId, OriginalPatientId = newRecord.PatientId };
            foreach (var field in PatientFields)
            {
                SetSource(mergedProperties, field, PatientValue(newRecord, field).DetermineSource(PatientValue(existing, field)));
            }

            foreach (var field in AdditionalFields)
            {
                var source = Value(newRecord.AdditionalInformation, field.Value).DetermineSource(Value(existing.AdditionalInformation, field.Value));
                SetSource(mergedProperties, field.Key, source == MergeSource.Unknown && strategy == MergeStrategy.ExistingPatientWins ? MergeSource.Existing : source);
            }

            return mergedProperties;
        }

        /// <summary>
        /// Copies the fields whose source is New from this incoming record into the stored one
        /// and returns the stored record.
        /// </summary>
        public static PatientRecord Merge(this PatientRecord newRecord, PatientRecord existing, MergedProperties mergedProperties)
        {
            foreach (var field in PatientFields.Where(f => Source(mergedProperties, f) == MergeSource.New))
            {
                typeof(PatientRecord).GetProperty(field).SetValue(existing, PatientValue(newRecord, field));
            }

            foreach (var field in AdditionalFields.Where(f => Source(mergedProperties, f.Key) == MergeSource.New))
            {
                typeof(AdditionalInformation).GetProperty(field.Value).SetValue(existing.AdditionalInformation, Value(newRecord.AdditionalInformation, field.Value));
            }

            return existing;
        }

        private static bool IsEmpty(object value)
            => value == null || value is string text && string.IsNullOrWhiteSpace(text)
               || value.GetType().IsValueType && value.Equals(Activator.CreateInstance(value.GetType()));

        private static object Value(object owner, string property) => owner.GetType().GetProperty(property).GetValue(owner);

        private static object PatientValue(IPatientOverview patient, string property) => typeof(IPatientOverview).GetProperty(property).GetValue(patient);

        private static MergeSource Source(MergedProperties mergedProperties, string field) => (MergeSource)Value(mergedProperties, field);

        private static void SetSource(MergedProperties mergedProperties, string field, MergeSource source)
            => typeof(MergedProperties).GetProperty(field).SetValue(mergedProperties, source);
    }
}
