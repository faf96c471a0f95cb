/*
 * Carries the patient record into the missing-data view, under a key equal to this class name.
 */
using Seldavex.Lordevan.DataModel;

namespace Seldavex.Lordevan.Modules.DeviceCommunication.ViewModels
{
    internal class MissingDataDialogParameters
    {
        public static string Key => nameof(MissingDataDialogParameters);
        public PatientRecord Patient { get; set; }
    }
}
