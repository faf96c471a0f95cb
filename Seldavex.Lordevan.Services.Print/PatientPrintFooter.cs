using Seldavex.Lordevan.DataModel;

namespace Seldavex.Lordevan.Services.Print
{
    /// <summary>
    /// What the footer of a patient's report shows.
    /// </summary>
    public class PatientPrintFooter
    {
        public IPatientOverview Patient { get; set; }
    }
}
