namespace Seldavex.Lordevan.Modules.Dialog
{
    /// <summary>
    /// The answer of a generic dialog. Every caller passes the declining button (Cancel, No, or
    /// none) first and the confirming one last, so the first button and a dialog closed without a
    /// choice both give <see cref="Cancelled"/>, and only the last button gives <see cref="Ok"/>.
    /// </summary>
    public enum GenericDialogResult
    {
        Cancelled,
        Ok
    }
}
