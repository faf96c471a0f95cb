namespace Seldavex.Lordevan.Services.Gdt
{
    /// <summary>
    /// The record type of a GDT file (field 8000).
    /// </summary>
    public enum GdtInformationType
    {
        None,

        /// <summary>
        /// Request for a new examination of the patient named in field 3000.
        /// </summary>
        S6302
    }
}
