using System;
using System.Collections.Concurrent;
using System.Threading;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using DRATELIO.Common.AutoUpdate.Common.Models;
using Prism.Regions;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Utilities;

namespace Lordevan.Tests
{
    /// <summary>
    /// What the segment tests share: stored lists in temporary files, view models whose
    /// constructor builds a WPF collection view (which does not load here), and a dialog presenter
    /// that answers from the test.
    /// </summary>
    internal static class SegmentTestHelpers
    {
        public static IPersistent<T> Persistent<T>() =>
            new XmlSerializer<T>(new Seldavex.Lordevan.Utilities.File(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml"), new Seldavex.Lordevan.Utilities.FileAccess()));

        /// <summary>
        /// The view model with only the given fields set; its own constructor is not run.
        /// </summary>
        public static T WithoutConstructor<T>(params (string Field, object Value)[] fields)
        {
            var viewModel = (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
            foreach (var (field, value) in fields)
            {
                typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(viewModel, value);
            }

            return viewModel;
        }

        public static void Call(object viewModel, string method, params object[] arguments) =>
            viewModel.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(viewModel, arguments);
    }

    /// <summary>
    /// Runs the continuations of the work it starts on the calling thread, one after another, as
    /// the program's UI thread does.
    /// </summary>
    internal sealed class UiThread : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new BlockingCollection<(SendOrPostCallback, object)>();

        /// <summary>
        /// What is posted after the work ended is dropped.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state)
        {
            try
            {
                queue.Add((d, state));
            }
            catch (InvalidOperationException)
            {
            }
        }

        public static void Run(Func<Task> work)
        {
            var previous = Current;
            var context = new UiThread();
            SetSynchronizationContext(context);
            try
            {
                var task = work();
                task.ContinueWith(_ => context.queue.CompleteAdding(), TaskScheduler.Default);
                foreach (var (callback, state) in context.queue.GetConsumingEnumerable())
                {
                    callback(state);
                }

                task.GetAwaiter().GetResult();
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
        }
    }

    internal class TestDialogPresenter : IDialogPresenter
    {
        public string File { get; set; }

        public string Text { get; private set; }

        public GenericDialogResult Answer { get; set; } = GenericDialogResult.Ok;

        public string ShowOpenFileDialog(string filter, ref int filterIndex, string initialDirectory = null) => File;

        public Task<GenericDialogResult> ShowGenericDialog(string title, string text, string firstButton, string secondButton)
        {
            Text = text;
            return Task.FromResult(Answer);
        }

        public Func<string, NavigationParameters, Task<NavigationParameters>> Dialog { get; set; }

        public Task<NavigationParameters> ShowDialog(string viewName, NavigationParameters parameters = null) => Dialog(viewName, parameters);

        public string ShowSaveFileDialog(string defaultExtension, string fileName, string filter, ref int filterIndex,
            bool createPrompt = false, bool overwritePrompt = true, string initialDirectory = null) => File;

        public Task<GenericDialogResult> ShowGenericDialog(string message, DialogType dialogType) => throw new NotSupportedException();

        public Task<GenericDialogResult> ShowUpdateInformationDialog(UpdateRequestResult update) => throw new NotSupportedException();

        public string ShowOpenDirectoryDialog() => throw new NotSupportedException();

        public Task ShowUploadFileDialog(string file) => throw new NotSupportedException();
    }
}
