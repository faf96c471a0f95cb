namespace Seldavex.Lordevan.Services.Print
{
    /// <summary>
    /// Holds the document that is printed next; the print dialog of the main program shows and
    /// prints it.
    /// </summary>
    public interface IPrintingService
    {
        PrintDocument Document { get; }
    }
}
