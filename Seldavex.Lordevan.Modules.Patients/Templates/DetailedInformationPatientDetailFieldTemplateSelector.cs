/*
 * Chooses the DataTemplate for one row of the detailed patient information section. Markup assigns
 * a template to each property below, and SelectTemplate picks the one whose name matches the row's
 * field kind. Rows that are not PatientDetailField items, and field kinds this section does not
 * list, are left to the base selector.
 */
using System.Windows;
using System.Windows.Controls;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;

namespace Seldavex.Lordevan.Modules.Patients.Templates
{
    /// <summary>
    /// Picks the template for a detailed patient detail field. The risk factor fields share one
    /// template, since the risk factor expander shows them both.
    /// </summary>
    internal class DetailedInformationPatientDetailFieldTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Every template property is null until markup sets it, and SelectTemplate then returns
        /// that null for the matching field, so a missing assignment is silent.
        /// </summary>
        public DataTemplate TimeOfBirthTemplate { get; set; }

        public DataTemplate ExpectedBirthDateTemplate { get; set; }

        public DataTemplate RegionalUniqueIdTemplate { get; set; }

        public DataTemplate TrackingVariable1Template { get; set; }

        public DataTemplate BirthOrderTemplate { get; set; }

        public DataTemplate BirthWeightTemplate { get; set; }

        public DataTemplate GestationalAgeTemplate { get; set; }

        public DataTemplate RaceTemplate { get; set; }

        public DataTemplate EthnicityTemplate { get; set; }

        public DataTemplate BirthFacilityTemplate { get; set; }

        public DataTemplate NurseryTypeTemplate { get; set; }

        public DataTemplate InsuranceTemplate { get; set; }

        public DataTemplate PrimaryCareProviderTemplate { get; set; }

        /// <summary>
        /// Serves both the RiskFactors and the OtherRiskFactor field.
        /// </summary>
        public DataTemplate RiskFactorsTemplate { get; set; }

        public DataTemplate EmailTemplate { get; set; }

        public DataTemplate LanguageTemplate { get; set; }

        public DataTemplate EducationLevelTemplate { get; set; }

        public DataTemplate AddressLine1Template { get; set; }

        public DataTemplate AddressLine2Template { get; set; }

        public DataTemplate CityTemplate { get; set; }

        public DataTemplate ZipPostalCodeTemplate { get; set; }

        public DataTemplate StateProvinceRegionTemplate { get; set; }

        /// <summary>
        /// Used for the CountryId field, whose name differs from the template's, so a search by
        /// name misses the pairing.
        /// </summary>
        public DataTemplate CountryTemplate { get; set; }

        public DataTemplate PhoneNumberTemplate { get; set; }

        /// <summary>
        /// WPF calls this for each item it shows; the choice depends only on the item's Field
        /// value, so the container argument goes unused except when passed to the base.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A null item or any other type fails this pattern and skips the switch.
            if (!(item is PatientDetailField field))
            {
                // The base DataTemplateSelector returns null, leaving the item without a template
                // from this selector.
                return base.SelectTemplate(item, container);
            }

            // Adding a field kind to this section needs both a template property and a case here;
            // without the case the field reaches the default branch.
            switch (field.Field)
            {
                case PatientDetailFieldEnum.TimeOfBirth:
                    return TimeOfBirthTemplate;
                case PatientDetailFieldEnum.ExpectedBirthDate:
                    return ExpectedBirthDateTemplate;
                case PatientDetailFieldEnum.RegionalUniqueId:
                    return RegionalUniqueIdTemplate;
                case PatientDetailFieldEnum.TrackingVariable1:
                    return TrackingVariable1Template;
                case PatientDetailFieldEnum.BirthOrder:
                    return BirthOrderTemplate;
                case PatientDetailFieldEnum.BirthWeight:
                    return BirthWeightTemplate;
                case PatientDetailFieldEnum.GestationalAge:
                    return GestationalAgeTemplate;
                case PatientDetailFieldEnum.Race:
                    return RaceTemplate;
                case PatientDetailFieldEnum.Ethnicity:
                    return EthnicityTemplate;
                case PatientDetailFieldEnum.BirthFacility:
                    return BirthFacilityTemplate;
                case PatientDetailFieldEnum.NurseryType:
                    return NurseryTypeTemplate;
                case PatientDetailFieldEnum.Insurance:
                    return InsuranceTemplate;
                case PatientDetailFieldEnum.PrimaryCareProvider:
                    return PrimaryCareProviderTemplate;
                case PatientDetailFieldEnum.RiskFactors:
                // This case label has no body, so OtherRiskFactor falls through and receives the
                // very template instance RiskFactors gets; changing that template changes both
                // rows.
                case PatientDetailFieldEnum.OtherRiskFactor:
                    return RiskFactorsTemplate;
                case PatientDetailFieldEnum.Email:
                    return EmailTemplate;
                case PatientDetailFieldEnum.Language:
                    return LanguageTemplate;
                case PatientDetailFieldEnum.EducationLevel:
                    return EducationLevelTemplate;
                case PatientDetailFieldEnum.AddressLine1:
                    return AddressLine1Template;
                case PatientDetailFieldEnum.AddressLine2:
                    return AddressLine2Template;
                case PatientDetailFieldEnum.City:
                    return CityTemplate;
                case PatientDetailFieldEnum.ZipPostalCode:
                    return ZipPostalCodeTemplate;
                case PatientDetailFieldEnum.StateProvinceRegion:
                    return StateProvinceRegionTemplate;
                case PatientDetailFieldEnum.CountryId:
                    return CountryTemplate;
                case PatientDetailFieldEnum.PhoneNumber:
                    return PhoneNumberTemplate;
                // Kinds handled elsewhere, such as the mother's fields in the sibling selector,
                // end here and get the base result.
                default:
                    return base.SelectTemplate(item, container);
            }
        }
    }
}
