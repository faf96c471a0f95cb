/*
 * Gives each caller of Create a new printing service, and each such service its own new
 * PrintDocument.
 */
namespace Seldavex.Lordevan.Services.Print
{
    public static class PrintingServiceFactory
    {
        public static IPrintingService Create() => new PrintingService();

        private class PrintingService : IPrintingService
        {
            public PrintDocument Document { get; } = new PrintDocument();
        }
    }
}
