/*
 * Lists the selectable patient tab items, including a None value alongside three named tabs.
 */
namespace Seldavex.Lordevan.Modules.Patients.ViewModels
{
    internal enum SelectedPatientTabItem
    {
        None,
        TestResults,
        PatientDetails,
        ContactInformation
    }
}
