/*
 * Chooses the WPF DataTemplate for each basic patient entry (id, names, birth date, gender,
 * consents and tracking id) among a patient's detail fields. The eight template properties are
 * assigned from outside. SelectTemplate maps a PatientDetailField's enum value to one of them and
 * leaves every other item to the base selector.
 */
using System.Windows;
using System.Windows.Controls;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;

namespace Seldavex.Lordevan.Modules.Patients.Templates
{
    internal class BasicInformationPatientDetailFieldTemplateSelector : DataTemplateSelector
    {
        public DataTemplate PatientIdTemplate { get; set; }

        public DataTemplate PatientLastNameTemplate { get; set; }

        public DataTemplate PatientFirstNameTemplate { get; set; }

        public DataTemplate PatientBirthDateTemplate { get; set; }

        public DataTemplate PatientGenderTemplate { get; set; }

        public DataTemplate PatientScreeningConsentTemplate { get; set; }

        public DataTemplate PatientTrackingConsentTemplate { get; set; }

        public DataTemplate PatientTrackingIdTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Items that are not PatientDetailField get the base selector's result, which is null
            // by default.
            if (!(item is PatientDetailField field))
            {
                return base.SelectTemplate(item, container);
            }

            // A case whose template property is unassigned returns null, just as an unknown field
            // does.
            switch (field.Field)
            {
                case PatientDetailFieldEnum.PatientId:
                    return PatientIdTemplate;
                case PatientDetailFieldEnum.LastName:
                    return PatientLastNameTemplate;
                case PatientDetailFieldEnum.FirstName:
                    return PatientFirstNameTemplate;
                case PatientDetailFieldEnum.BirthDate:
                    return PatientBirthDateTemplate;
                case PatientDetailFieldEnum.Gender:
                    return PatientGenderTemplate;
                case PatientDetailFieldEnum.HasScreeningConsent:
                    return PatientScreeningConsentTemplate;
                case PatientDetailFieldEnum.HasTrackingConsent:
                    return PatientTrackingConsentTemplate;
                case PatientDetailFieldEnum.TrackingId:
                    return PatientTrackingIdTemplate;
                // Alternate-contact fields, for example, fall through to here.
                default:
                    return base.SelectTemplate(item, container);
            }
        }
    }
}
