/*
 * Keeps the stored list of patient fields complete, and reads and sets each field's visible and
 * mandatory flags. The base class loads the stored items first. The constructor then appends an
 * entry for every enum value that has none, taking its flags from the device's field setting, so a
 * field newly added to the enum gets an entry on the next start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.Patients;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Services.Device
{
    /// <summary>
    /// The patient fields of the device, one entry per field. A field missing from the stored
    /// list is added with the visibility and the mandatory flag of the device's field setting.
    /// </summary>
    public class PatientFieldListService : ListService<PatientField>
    {
        public PatientFieldListService(IPersistent<List<PatientField>> persistent, PatientFieldsService patientFieldsService)
            : base(persistent)
        {
            var patientFields = patientFieldsService.PatientFields;
            foreach (PatientFieldEnum field in Enum.GetValues(typeof(PatientFieldEnum)))
            {
                // Stored entries keep their flags. Only missing fields are added, so each enum
                // value ends up with at least one entry.
                if (Items.All(item => item.Field != field))
                {
                    Items.Add(new PatientField
                    {
                        Field = field,
                        IsVisible = patientFields.VisibleFields.Contains(field),
                        IsMandatory = patientFields.MandatoryFields.Contains(field)
                    });
                }
            }
        }

        /// <summary>
        /// A field with no entry counts as neither mandatory nor visible. If a field has several
        /// entries, one set flag is enough.
        /// </summary>
        public bool IsMandatory(PatientFieldEnum field) => Items.Any(item => item.Field == field && item.IsMandatory);

        public bool IsVisible(PatientFieldEnum field) => Items.Any(item => item.Field == field && item.IsVisible);

        /// <summary>
        /// Sets both flags together on every entry of the field. A field with no entry is left as
        /// it is.
        /// </summary>
        public void SetIsMandatory(PatientFieldEnum field, bool isMandatory, bool isVisible)
        {
            foreach (var item in Items.Where(item => item.Field == field))
            {
                item.IsMandatory = isMandatory;
                item.IsVisible = isVisible;
            }
        }
    }
}
