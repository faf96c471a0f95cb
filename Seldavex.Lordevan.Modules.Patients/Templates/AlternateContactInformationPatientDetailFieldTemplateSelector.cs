/*
 * Chooses the WPF DataTemplate for each alternate-contact entry in a patient's detail fields. The
 * ten template properties are assigned by whoever creates the selector. SelectTemplate maps the
 * PatientDetailFieldEnum value of a PatientDetailField item to one of those properties. Items of
 * any other type, and fields outside the alternate-contact group, go to the base selector.
 */
using System.Windows;
using System.Windows.Controls;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;

namespace Seldavex.Lordevan.Modules.Patients.Templates
{
    internal class AlternateContactInformationPatientDetailFieldTemplateSelector : DataTemplateSelector
    {
        public DataTemplate AlternateContactLastNameTemplate { get; set; }

        public DataTemplate AlternateContactFirstNameTemplate { get; set; }

        public DataTemplate AlternateContactAddressLine1Template { get; set; }

        public DataTemplate AlternateContactAddressLine2Template { get; set; }

        public DataTemplate AlternateContactCityTemplate { get; set; }

        public DataTemplate AlternateContactZipTemplate { get; set; }

        public DataTemplate AlernateContactStateTemplate { get; set; }

        public DataTemplate AlternateContactPhoneTemplate { get; set; }

        public DataTemplate AlternateContactLanguageTemplate { get; set; }

        public DataTemplate AlternateContactRelationshipTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The pattern match both checks the item's type and binds it, so the switch below only
            // ever sees a PatientDetailField.
            if (!(item is PatientDetailField field))
            {
                return base.SelectTemplate(item, container);
            }

            // If a template property was never assigned, its case returns null, which is the same
            // result as the base selector's default.
            switch (field.Field)
            {
                case PatientDetailFieldEnum.AlternateContactLastName:
                    return AlternateContactLastNameTemplate;
                case PatientDetailFieldEnum.AlternateContactFirstName:
                    return AlternateContactFirstNameTemplate;
                case PatientDetailFieldEnum.AlternateContactAddressLine1:
                    return AlternateContactAddressLine1Template;
                case PatientDetailFieldEnum.AlternateContactAddressLine2:
                    return AlternateContactAddressLine2Template;
                case PatientDetailFieldEnum.AlternateContactCity:
                    return AlternateContactCityTemplate;
                case PatientDetailFieldEnum.AlternateContactZipPostalCode:
                    return AlternateContactZipTemplate;
                case PatientDetailFieldEnum.AlternateContactStateProvinceRegion:
                    // The state field reads AlernateContactStateTemplate, so a template must be
                    // assigned to the property under exactly that name to be used here.
                    return AlernateContactStateTemplate;
                case PatientDetailFieldEnum.AlternateContactPhoneNumber:
                    return AlternateContactPhoneTemplate;
                case PatientDetailFieldEnum.AlternateContactLanguage:
                    return AlternateContactLanguageTemplate;
                case PatientDetailFieldEnum.AlternateContactRelationship:
                    return AlternateContactRelationshipTemplate;
                // Fields from other groups, such as PatientId or LastName, land here and get the
                // base selector's null template.
                default:
                    return base.SelectTemplate(item, container);
            }
        }
    }
}
