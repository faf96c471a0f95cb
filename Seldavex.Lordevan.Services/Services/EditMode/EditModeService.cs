namespace Seldavex.Lordevan.Services.EditMode
{
    /// <summary>
    /// Whether the user is editing a patient, for the parts that must not interrupt an edit (the
    /// shell's close, the host's patient switch). There is one instance for the whole program:
    /// the container hands out <see cref="Instance" />.
    /// </summary>
    public class EditModeService : IEditModeService
    {
        private EditModeService()
        {
        }

        public static EditModeService Instance { get; } = new EditModeService();

        public bool IsEditing { get; set; }

        /// <summary>
        /// Set when an edit starts that should point the user at the empty mandatory fields.
        /// </summary>
        public bool HighlightMissingFieldValue { get; set; }
    }
}
