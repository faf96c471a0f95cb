/*
 * Holds a patient's extra details as a plain property bag with no logic of its own; PatientRecord
 * carries one instance, and PatientRepository writes it into the patient's XML along with the rest
 * of the record. RiskFactors starts as an empty list, so a new record can take entries without a
 * null check.
 */
using System;
using System.Collections.Generic;
using Seldavex.Lordevan.Enumerations;

namespace Seldavex.Lordevan.DataModel
{
    /// <summary>
    /// The patient's details beyond name, birth and gender. Code-list values (race, ethnicity,
    /// facility, physician...) are held as the chosen text.
    /// </summary>
    public class AdditionalInformation
    {
        public List<RiskFactor> RiskFactors { get; set; } = new List<RiskFactor>();

        public string OtherRiskFactor { get; set; }

        /// <summary>
        /// The reason-not-screened group describes one decision not to screen, with per-method
        /// flags for ABR, DPOAE and TEOAE and a flag for whether it was exported.
        /// </summary>
        public ReasonNotScreened ReasonNotScreened { get; set; }

        /// <summary>
        /// When the reason not screened was recorded, as an ISO 8601 string.
        /// </summary>
        public string ReasonNotScreenedCreateDate { get; set; }

        public string ReasonNotScreenedScreener { get; set; }

        public string ReasonNotScreenedFacility { get; set; }

        public HospitalStatus ReasonNotScreenedHospitalStatus { get; set; }

        public ScreeningStage ReasonNotScreenedScreeningStage { get; set; }

        public bool IsAbrNotScreened { get; set; }

        public bool IsDpoaeNotScreened { get; set; }

        public bool IsTeoaeNotScreened { get; set; }

        public bool IsReasonNotScreenedExported { get; set; }

        /// <summary>
        /// Null means the question was not answered, while false is an explicit no.
        /// </summary>
        public bool? HasScreeningConsent { get; set; }

        public bool? HasTrackingConsent { get; set; }

        public string TrackingId { get; set; }

        public string RegionalUniqueId { get; set; }

        public string TrackingVariable1 { get; set; }

        /// <summary>
        /// Stays null when unknown, unlike the record's own BirthDate, which is never null.
        /// </summary>
        public DateTime? ExpectedBirthDate { get; set; }

        public BirthOrder BirthOrder { get; set; }

        /// <summary>
        /// An unset weight reads as 0 rather than null.
        /// </summary>
        public double BirthWeightInGrams { get; set; }

        /// <summary>
        /// Held as free text, so no unit or range is enforced here.
        /// </summary>
        public string GestationalAge { get; set; }

        public string Race { get; set; }

        public string Ethnicity { get; set; }

        public string BirthFacility { get; set; }

        public string NurseryType { get; set; }

        public string Insurance { get; set; }

        public string PrimaryCareProvider { get; set; }

        public string Language { get; set; }

        public string EducationLevel { get; set; }

        public string MothersId { get; set; }

        public string MothersLastName { get; set; }

        public string MothersFirstName { get; set; }

        public string MothersMaidenName { get; set; }

        public DateTime? MothersBirthDate { get; set; }

        public string MothersRace { get; set; }

        public string MothersVisualOralLanguage { get; set; }

        public bool? MothersWIC { get; set; }

        public bool? MothersADA { get; set; }

        public string AddressLine1 { get; set; }

        public string AddressLine2 { get; set; }

        public string City { get; set; }

        public string ZipPostalCode { get; set; }

        public string StateProvinceRegion { get; set; }

        /// <summary>
        /// An int, unlike the text-valued code lists, so an unset country reads as 0.
        /// </summary>
        public int CountryId { get; set; }

        public string PhoneNumber { get; set; }

        /// <summary>
        /// The alternate contact fields describe a second person with the same layout as the
        /// patient's own address and phone fields.
        /// </summary>
        public string AlternateContactLastName { get; set; }

        public string AlternateContactFirstName { get; set; }

        public string AlternateContactAddressLine1 { get; set; }

        public string AlternateContactAddressLine2 { get; set; }

        public string AlternateContactCity { get; set; }

        public string AlternateContactZipPostalCode { get; set; }

        public string AlternateContactStateProvinceRegion { get; set; }

        public string AlternateContactPhoneNumber { get; set; }

        public string AlternateContactLanguage { get; set; }

        public string AlternateContactRelationship { get; set; }
    }
}
