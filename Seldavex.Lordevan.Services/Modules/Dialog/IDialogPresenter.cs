using System.Threading.Tasks;
using DRATELIO.Common.AutoUpdate.Common.Models;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Dialog
{
    public interface IDialogPresenter
    {
        /// <summary>
        /// Shows the view registered under <paramref name="viewName"/> in the shell's dialog host,
        /// navigates it with <paramref name="parameters"/>, and gives its view model's Result once
        /// it requests to close.
        /// </summary>
        Task<NavigationParameters> ShowDialog(string viewName, NavigationParameters parameters = null);

        Task<GenericDialogResult> ShowGenericDialog(string message, DialogType dialogType);

        /// <summary>
        /// An empty <paramref name="firstButton"/> shows the last button only.
        /// </summary>
        Task<GenericDialogResult> ShowGenericDialog(string title, string text, string firstButton, string secondButton);

        Task<GenericDialogResult> ShowUpdateInformationDialog(UpdateRequestResult update);

        /// <summary>
        /// Uploads <paramref name="file"/> to the selected upload target and shows how it went;
        /// completes when the user closes the dialog.
        /// </summary>
        Task ShowUploadFileDialog(string file);

        /// <summary>
        /// The chosen file, or null when cancelled. <paramref name="filterIndex"/> is the 1-based
        /// index of the filter shown first (0 for the first) and comes back as the one chosen.
        /// </summary>
        string ShowOpenFileDialog(string filter, ref int filterIndex, string initialDirectory = null);

        /// <inheritdoc cref="ShowOpenFileDialog"/>
        string ShowSaveFileDialog(string defaultExtension, string fileName, string filter, ref int filterIndex,
            bool createPrompt = false, bool overwritePrompt = true, string initialDirectory = null);

        /// <summary>
        /// The chosen folder, or null when cancelled.
        /// </summary>
        string ShowOpenDirectoryDialog();
    }
}
