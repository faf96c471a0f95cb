namespace Seldavex.Lordevan.Atlas
{
    /// <summary>
    /// One changed value of a patient or a test. Entity is "Patient" or "Test", Label names the
    /// change (created, updated...), and the values are kept as invariant text.
    /// </summary>
    public class AuditLogInformation : DbLogEntry
    {
        public string Entity { get; set; }

        public string Label { get; set; }

        public string PatientId { get; set; }

        public string TestId { get; set; }

        public string User { get; set; }

        public string Property { get; set; }

        /// <summary>
        /// Name of the value's type, for example "Boolean", "String" or "RiskFactor".
        /// </summary>
        public string DataType { get; set; }

        public string OldValue { get; set; } = string.Empty;

        public string NewValue { get; set; } = string.Empty;
    }
}
