/*
 * Chooses the DataTemplate for one row of the mother's information section, matching the row's
 * field kind to the template property of the same name that markup assigns. Items that are not
 * PatientDetailField and kinds outside the nine mother fields go to the base selector.
 */
using System.Windows;
using System.Windows.Controls;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;

namespace Seldavex.Lordevan.Modules.Patients.Templates
{
    /// <summary>
    /// Picks the template for a mother's information field from the templates assigned to its
    /// properties.
    /// </summary>
    internal class MotherInformationPatientDetailFieldTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Each property is null until markup sets it; SelectTemplate then returns null for that
        /// field.
        /// </summary>
        public DataTemplate MothersIdTemplate { get; set; }

        public DataTemplate MothersLastNameTemplate { get; set; }

        public DataTemplate MothersFirstNameTemplate { get; set; }

        public DataTemplate MothersMaidenNameTemplate { get; set; }

        public DataTemplate MothersBirthDateTemplate { get; set; }

        public DataTemplate MothersRaceTemplate { get; set; }

        public DataTemplate MothersVisualOralLanguageTemplate { get; set; }

        public DataTemplate MothersWICTemplate { get; set; }

        public DataTemplate MothersADATemplate { get; set; }

        /// <summary>
        /// Only the item's Field value decides the template; the container is passed on to the base
        /// alone.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (!(item is PatientDetailField field))
            {
                return base.SelectTemplate(item, container);
            }

            // Each case maps exactly one kind to its own template, so unlike the detailed selector
            // no two fields share one.
            switch (field.Field)
            {
                case PatientDetailFieldEnum.MothersId:
                    return MothersIdTemplate;
                case PatientDetailFieldEnum.MothersLastName:
                    return MothersLastNameTemplate;
                case PatientDetailFieldEnum.MothersFirstName:
                    return MothersFirstNameTemplate;
                case PatientDetailFieldEnum.MothersMaidenName:
                    return MothersMaidenNameTemplate;
                case PatientDetailFieldEnum.MothersBirthDate:
                    return MothersBirthDateTemplate;
                case PatientDetailFieldEnum.MothersRace:
                    return MothersRaceTemplate;
                case PatientDetailFieldEnum.MothersVisualOralLanguage:
                    return MothersVisualOralLanguageTemplate;
                case PatientDetailFieldEnum.MothersWIC:
                    return MothersWICTemplate;
                case PatientDetailFieldEnum.MothersADA:
                    return MothersADATemplate;
                // Fields of the detailed section land here and get null from the base
                // DataTemplateSelector.
                default:
                    return base.SelectTemplate(item, container);
            }
        }
    }
}
