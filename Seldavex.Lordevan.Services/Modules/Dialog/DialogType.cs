namespace Seldavex.Lordevan.Modules.Dialog
{
    /// <summary>
    /// The buttons of a generic dialog shown with a message only.
    /// </summary>
    public enum DialogType
    {
        YesNo
    }
}
