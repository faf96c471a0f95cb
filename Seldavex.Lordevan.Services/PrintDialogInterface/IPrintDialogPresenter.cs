namespace Seldavex.Lordevan.PrintDialogInterface
{
    /// <summary>
    /// Opens the print dialog of the main program.
    /// </summary>
    public interface IPrintDialogPresenter
    {
        void ShowDialog();
    }
}
