/*
 * Opens dialog views in the shell's DialogHost and keeps them in openViews as a stack, so a dialog
 * opened from another covers it and closing it shows the one below. Open resolves the view by
 * name, hooks the view model's RequestClose, then navigates view and view model with the
 * parameters. The returned task completes with the view model's Result only when RequestClose
 * runs. The file and folder dialogs are modal system dialogs that return the chosen path, or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DRATELIO.Common.AutoUpdate.Common.Models;
using Microsoft.Win32;
using Prism.Regions;
using Seldavex.Lordevan.MaterialDesign.Controls;
using Seldavex.Lordevan.Translations.Properties;
using Unity;

namespace Seldavex.Lordevan.Modules.Dialog
{
    /// <summary>
    /// Shows dialogs inside the main window's DialogHost (named "DialogHost" in the shell), a
    /// dialog opened from another one on top of it, and the system file and folder dialogs.
    /// </summary>
    public class DialogPresenter : IDialogPresenter
    {
        public const string GenericDialogView = "Seldavex.Lordevan.Modules.Dialog.GenericDialogView";
        public const string UploadFileView = "Seldavex.Lordevan.Modules.Dialog.UploadFileView";

        private readonly IUnityContainer container;

        /// <summary>
        /// The views shown, the last one on top.
        /// </summary>
        private readonly List<object> openViews = new List<object>();

        public DialogPresenter(IUnityContainer container)
        {
            this.container = container;
        }

        public Task<NavigationParameters> ShowDialog(string viewName, NavigationParameters parameters = null)
        {
            // Invoke runs Open on the UI thread and returns at once with the pending task, which
            // finishes only when the dialog closes.
            return Application.Current.Dispatcher.Invoke(() => Open(viewName, parameters));
        }

        private Task<NavigationParameters> Open(string viewName, NavigationParameters parameters)
        {
            var host = (DialogHost)Application.Current.MainWindow.FindName("DialogHost");
            var view = container.Resolve<object>(viewName);
            // Views that are not FrameworkElements have no view model here, and a null view model
            // fails both the IDialogAware and INavigationAware checks.
            var viewModel = (view as FrameworkElement)?.DataContext;
            var context = new NavigationContext(null, new Uri(viewName, UriKind.Relative), parameters);
            var closed = new TaskCompletionSource<NavigationParameters>();

            if (viewModel is IDialogAware dialogAware)
            {
                // RequestClose is set before the view is added and navigated to, so a view model
                // may close already in OnNavigatedTo.
                dialogAware.RequestClose = () => host.Dispatcher.Invoke(() =>
                {
                    // A view already removed makes a second close do nothing, so OnNavigatedFrom
                    // and the result run once.
                    if (!openViews.Remove(view))
                    {
                        return;
                    }

                    // With A open and B opened from it, closing B shows A and keeps the host open;
                    // closing A then sets null content and closes the host.
                    host.DialogContent = openViews.LastOrDefault();
                    host.IsOpen = openViews.Count > 0;
                    Navigate(view, viewModel, aware => aware.OnNavigatedFrom(context));
                    closed.TrySetResult(dialogAware.Result);
                });
            }

            openViews.Add(view);
            host.DialogContent = view;
            host.IsOpen = true;
            Navigate(view, viewModel, aware => aware.OnNavigatedTo(context));
            return closed.Task;
        }

        /// <summary>
        /// Calls action on the view and on its view model, but only once when the view is its own
        /// DataContext.
        /// </summary>
        private static void Navigate(object view, object viewModel, Action<INavigationAware> action)
        {
            if (view is INavigationAware awareView)
            {
                action(awareView);
            }

            if (viewModel is INavigationAware awareViewModel && viewModel != view)
            {
                action(awareViewModel);
            }
        }

        public Task<GenericDialogResult> ShowGenericDialog(string message, DialogType dialogType)
        {
            // Shows no title, with No first and Yes second, so Yes gives Ok.
            return ShowGenericDialog(string.Empty, message, Strings.No, Strings.Yes);
        }

        public async Task<GenericDialogResult> ShowGenericDialog(string title, string text, string firstButton, string secondButton)
        {
            var result = await ShowDialog(GenericDialogView, new NavigationParameters
            {
                { "Title", title },
                { "Text", text },
                { "FirstButton", firstButton },
                { "SecondButton", secondButton }
            });
            // A null result, or a value under "Result" that is not a GenericDialogResult, gives
            // Cancelled.
            return result?["Result"] as GenericDialogResult? ?? GenericDialogResult.Cancelled;
        }

        public Task<GenericDialogResult> ShowUpdateInformationDialog(UpdateRequestResult update)
        {
            return ShowGenericDialog(Strings.UpdateInformationDialog_Header, string.Format(Strings.UpdateInformationDialog_Body, update.Version, update.ReleaseNotes),
                Strings.No, Strings.Yes);
        }

        public Task ShowUploadFileDialog(string file)
        {
            // Completes when the upload dialog closes; its result is not read.
            return ShowDialog(UploadFileView, new NavigationParameters { { "File", file } });
        }

        public string ShowOpenFileDialog(string filter, ref int filterIndex, string initialDirectory = null)
        {
            return ShowFileDialog(new OpenFileDialog(), filter, ref filterIndex, initialDirectory);
        }

        public string ShowSaveFileDialog(string defaultExtension, string fileName, string filter, ref int filterIndex,
            bool createPrompt = false, bool overwritePrompt = true, string initialDirectory = null)
        {
            var dialog = new SaveFileDialog
            {
                DefaultExt = defaultExtension,
                FileName = fileName,
                CreatePrompt = createPrompt,
                OverwritePrompt = overwritePrompt
            };
            return ShowFileDialog(dialog, filter, ref filterIndex, initialDirectory);
        }

        private static string ShowFileDialog(FileDialog dialog, string filter, ref int filterIndex, string initialDirectory)
        {
            dialog.Filter = filter;
            dialog.InitialDirectory = initialDirectory;
            // Zero or less keeps the dialog's own default; for example 2 preselects the second
            // filter.
            if (filterIndex > 0)
            {
                dialog.FilterIndex = filterIndex;
            }

            // ShowDialog gives null or false when cancelled, which returns null and leaves
            // filterIndex as passed.
            if (dialog.ShowDialog(Application.Current.MainWindow) != true)
            {
                return null;
            }

            filterIndex = dialog.FilterIndex;
            return dialog.FileName;
        }

        public string ShowOpenDirectoryDialog()
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dialog.SelectedPath : null;
            }
        }
    }
}
