/*
 * Seven segments in order; Patients is zero, the default value.
 */
namespace Seldavex.Lordevan.Enumerations
{
    public enum Segment
    {
        Patients,
        Tests,
        UnassignedTests,
        ImportPatients,
        Configuration,
        Devices,
        Administration
    }
}
