/*
 * A tab-separated FileHelpers record for one HiTrack patient line. It is also the base of the
 * exported test record, so exported lines begin with these same columns. ToPatientRecord turns it
 * into a PatientRecord, passing most columns through and turning code-list columns into texts.
 */
using System;
using FileHelpers;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.Export.HiTrack;

namespace Seldavex.Lordevan.Services.Import
{
    /// <summary>
    /// One patient line of a HiTrack file: tab separated, dates as yyyy-MM-dd, code-list values
    /// as their HiTrack codes.
    /// </summary>
    [DelimitedRecord("\t")]
    public class HiTrackImportFilePatient
    {
        /// <summary>
        /// FileHelpers maps columns to fields in declaration order, so reordering fields changes
        /// which column each one reads and writes.
        /// </summary>
        public string PatientId;
        public string LastName;
        public string FirstName;
        /// <summary>M, F or empty.</summary>
        public string Gender;
        /// <summary>
        /// Nullable so that an empty date column reads as null; ToPatientRecord then stores
        /// default(DateTime).
        /// </summary>
        [FieldConverter(ConverterKind.Date, "yyyy-MM-dd")]
        public DateTime? BirthDate;
        public string TimeOfBirth;
        public string MothersLastName;
        public string MothersFirstName;
        public string BirthFacility;
        public string NurseryType;
        public string Insurance;
        public string Physician;
        public string TrackingId;
        public string HiTrackId;
        public string Race;
        public string Ethnicity;
        public string ZipPostalCode;
        public string PhoneNumber;

        public PatientRecord ToPatientRecord()
        {
            // Gender matches only upper-case M and F exactly; any other value, lower case
            // included, becomes None. Physician goes straight through as the primary care
            // provider, and HiTrackId as the regional unique id.
            return new PatientRecord
            {
                PatientId = PatientId,
                LastName = LastName,
                FirstName = FirstName,
                Gender = Gender == "M" ? Enumerations.Gender.Male : Gender == "F" ? Enumerations.Gender.Female : Enumerations.Gender.None,
                BirthDate = BirthDate ?? default,
                TimeOfBirth = TimeOfBirth,
                AdditionalInformation = new AdditionalInformation
                {
                    MothersLastName = MothersLastName,
                    MothersFirstName = MothersFirstName,
                    BirthFacility = BirthFacility,
                    NurseryType = HiTrackNurseryType.NurseryTypes.ToText(NurseryType),
                    Insurance = HiTrackInsurance.Insurances.ToText(Insurance),
                    PrimaryCareProvider = Physician,
                    TrackingId = TrackingId,
                    RegionalUniqueId = HiTrackId,
                    Race = HiTrackRace.Races.ToText(Race),
                    Ethnicity = HiTrackEthnicity.Ethnicities.ToText(Ethnicity),
                    ZipPostalCode = ZipPostalCode,
                    PhoneNumber = PhoneNumber
                }
            };
        }
    }
}
