/*
 * Carries the missing-data choice back to the caller in navigation parameters, under a key equal
 * to this class name.
 */
using Seldavex.Lordevan.Services.Patients.Import;

namespace Seldavex.Lordevan.Modules.DeviceCommunication.ViewModels
{
    internal class MissingDataDialogResult
    {
        public static string Key => nameof(MissingDataDialogResult);

        public MissingDataResolutionData MissingDataResolutionData { get; set; }
    }
}
