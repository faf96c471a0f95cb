namespace Seldavex.Lordevan.Services.EditMode
{
    public interface IEditModeService
    {
        /// <summary>
        /// True while a patient record is being edited.
        /// </summary>
        bool IsEditing { get; }
    }
}
