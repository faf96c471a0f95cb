namespace Seldavex.Lordevan.Services.Print
{
    /// <summary>
    /// How much of each test a patient report prints.
    /// </summary>
    public enum ReportFormat
    {
        Basic,
        Detailed
    }
}
