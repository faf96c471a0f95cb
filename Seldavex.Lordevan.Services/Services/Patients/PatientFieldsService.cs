using System;
using System.Linq;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Services.Patients
{
    /// <summary>
    /// The device's patient fields as one setting: the visible and the mandatory ones. Without a
    /// stored setting every field is visible and none is mandatory.
    /// </summary>
    public class PatientFieldsService
    {
        public PatientFieldsService(IPersistent<PatientFields> persistent)
        {
            try
            {
                PatientFields = persistent.Restore();
            }
            catch (PersistentFailedException)
            {
                PatientFields = new PatientFields
                {
                    VisibleFields = Enum.GetValues(typeof(PatientFieldEnum)).Cast<PatientFieldEnum>().ToList()
                };
            }
        }

        public PatientFields PatientFields { get; }
    }
}
