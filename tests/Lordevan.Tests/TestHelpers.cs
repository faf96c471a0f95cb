using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using DRATELIO.Common.AutoUpdate.Common.Models;
using IA.Atlas.Adapter;
using IA.Database.AtlasDatabase;
using Prism.Regions;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.PrintDialogInterface;
using Seldavex.Lordevan.Utilities;
using Xunit;

namespace Lordevan.Tests
{
    /// <summary>
    /// A test with a temporary folder of its own for the files it stores, deleted afterwards.
    /// </summary>
    public abstract class TempFolderTests : IDisposable
    {
        protected readonly string Folder = Directory.CreateTempSubdirectory().FullName;

        /// <summary>
        /// Stored as XML in a file of the folder, as the Bootstrapper stores the local settings.
        /// </summary>
        protected IPersistent<T> Persistent<T>(string name = null) =>
            new XmlSerializer<T>(new Seldavex.Lordevan.Utilities.File(Path.Combine(Folder, name ?? Guid.NewGuid() + ".xml"), new Seldavex.Lordevan.Utilities.FileAccess()));

        /// <summary>
        /// Offers a newer release of the product, whose file holds <paramref name="content" />: the
        /// test's folder becomes the update folder in the program's settings, which the test holds.
        /// </summary>
        protected void Release(string product, Version version, string content)
        {
            ProgramDataFiles.WriteSettings($"<UpdateFolder>{Folder}</UpdateFolder>");
            System.IO.File.WriteAllText(Path.Combine(Folder, product + ".xml"),
                $"<Release><Version>{version}</Version><ReleaseNotes>Fixes</ReleaseNotes><File>{product}.setup</File></Release>");
            System.IO.File.WriteAllText(Path.Combine(Folder, product + ".setup"), content);
        }

        protected static ListService<T> List<T>(params T[] items) where T : INotifyPropertyChanged
            => new ListService<T>(new StaticValueProvider<List<T>>(items.ToList()));

        public virtual void Dispose()
        {
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
                // A file still written to in the background is left to the system's temp cleanup.
            }
        }
    }

    /// <summary>
    /// A test on the host platform stand-in, on its own store file in the test's folder (named by
    /// ATLAS_DATA_FILE, which is put back afterwards).
    /// </summary>
    public abstract class StoreTests : TempFolderTests
    {
        protected const string MainProgramId = "9d990f36-c0c1-4c82-bbf2-43013cf017e4";

        private readonly string savedStoreFile = Environment.GetEnvironmentVariable("ATLAS_DATA_FILE");

        protected StoreTests()
        {
            Environment.SetEnvironmentVariable("ATLAS_DATA_FILE", Path.Combine(Folder, "Atlas.xml"));
            Connect();
        }

        protected IAtlasAdapter Adapter { get; private set; }

        protected PatientDataStore Store { get; private set; }

        /// <summary>
        /// As the Bootstrapper registers the store after the initializer created the database.
        /// </summary>
        protected void Connect()
        {
            AtlasDatabase.Create(MainProgramId);
            Adapter = AtlasDatabase.Adapter;
            Store = new PatientDataStore(new PatientRepository(Adapter), new SessionRepository(Adapter), new AuditLogService(new DbLog(Adapter), Adapter));
        }

        public override void Dispose()
        {
            Environment.SetEnvironmentVariable("ATLAS_DATA_FILE", savedStoreFile);
            base.Dispose();
        }

        protected static PatientRecord Patient(string patientId, string lastName, string firstName, params Test[] tests) => new PatientRecord
        {
            PatientId = patientId,
            LastName = lastName,
            FirstName = firstName,
            Gender = Gender.Female,
            BirthDate = new DateTime(2024, 3, 1),
            Tests = tests.ToList()
        };

        protected static Test Test(int day, EarSide side = EarSide.Left) => new Test
        {
            Date = new DateTime(2024, 3, day, 10, 30, 0), Method = TestMethod.TEOAE, Side = side, Screener = "Anna", Facility = "North", RawData = new[] { (byte)side }
        };

        protected PatientRecord Stored(string patientId) => Store.Read(Store.Query(patientId).Single(p => p.PatientId == patientId).Id);
    }

    /// <summary>
    /// Files of the program's data folder (%ProgramData%) that a test writes. Every test run on
    /// the machine shares them, so the test holds them alone (a lock file in the temp folder) and
    /// puts them back as they were, deleting what it created.
    /// </summary>
    internal sealed class ProgramDataFiles : IDisposable
    {
        public static readonly string SettingsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ApplicationInfo.ProductName, "ApplicationSettings.xml");

        private readonly FileStream held;
        private readonly Dictionary<string, byte[]> saved;
        private readonly string[] createdFolders;

        /// <summary>
        /// Writes the program's settings, ApplicationSettings.xml, with the given elements.
        /// </summary>
        public static void WriteSettings(string elements)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            System.IO.File.WriteAllText(SettingsFile, $"<Settings>{elements}</Settings>");
        }

        public ProgramDataFiles(params string[] paths)
        {
            for (var lockFile = Path.Combine(Path.GetTempPath(), "Lordevan.Tests.ProgramData.lock"); held == null; )
            {
                try
                {
                    held = new FileStream(lockFile, FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException)
                {
                    Thread.Sleep(100);
                }
            }

            saved = paths.ToDictionary(path => path, path => System.IO.File.Exists(path) ? System.IO.File.ReadAllBytes(path) : null);
            createdFolders = paths.Select(Path.GetDirectoryName).Distinct().Where(folder => !Directory.Exists(folder)).ToArray();
        }

        public void Dispose()
        {
            foreach (var (path, bytes) in saved)
            {
                if (bytes != null)
                {
                    System.IO.File.WriteAllBytes(path, bytes);
                }
                else if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }
            }

            foreach (var folder in createdFolders.Where(Directory.Exists))
            {
                Directory.Delete(folder);
            }

            held.Dispose();
        }
    }

    /// <summary>
    /// View models whose constructor builds a WPF collection view, which does not load here.
    /// </summary>
    internal static class TestHelpers
    {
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

    /// <summary>
    /// The user at the dialogs: a dialog view is answered by <see cref="Dialog" />, a file dialog
    /// with <see cref="File" />, a question with <see cref="Answer" />. <see cref="Shown" /> keeps
    /// the texts, filters and file names shown.
    /// </summary>
    internal class TestDialogPresenter : IDialogPresenter, IPrintDialogPresenter
    {
        public List<string> Shown { get; } = new List<string>();

        public string File { get; set; }

        public GenericDialogResult Answer { get; set; } = GenericDialogResult.Ok;

        public Func<string, NavigationParameters, Task<NavigationParameters>> Dialog { get; set; }

        public Task<NavigationParameters> ShowDialog(string viewName, NavigationParameters parameters = null) => Dialog(viewName, parameters);

        public Task<GenericDialogResult> ShowGenericDialog(string title, string text, string firstButton, string secondButton) => Show(text);

        public Task<GenericDialogResult> ShowGenericDialog(string message, DialogType dialogType) => Show(message);

        public Task<GenericDialogResult> ShowUpdateInformationDialog(UpdateRequestResult update) => Show($"update {update.Version}: {update.ReleaseNotes}");

        public Task ShowUploadFileDialog(string file) => Show("upload " + file);

        public string ShowOpenFileDialog(string filter, ref int filterIndex, string initialDirectory = null)
        {
            Shown.Add(filter);
            return File;
        }

        public string ShowSaveFileDialog(string defaultExtension, string fileName, string filter, ref int filterIndex,
            bool createPrompt = false, bool overwritePrompt = true, string initialDirectory = null)
        {
            Shown.Add($"{defaultExtension} {fileName} {filter}");
            return File;
        }

        public string ShowOpenDirectoryDialog() => File;

        void IPrintDialogPresenter.ShowDialog()
        {
        }

        private Task<GenericDialogResult> Show(string text)
        {
            Shown.Add(text);
            return Task.FromResult(Answer);
        }
    }

    /// <summary>
    /// Records where it is asked to navigate.
    /// </summary>
    internal class TestRegionManager : List<(string Region, string View)>, IRegionManager
    {
        private readonly SemaphoreSlim navigated = new SemaphoreSlim(0);

        public List<string> Views => this.Select(navigation => navigation.View).ToList();

        /// <summary>
        /// The view of the next navigation, which may come from another thread.
        /// </summary>
        public async Task<string> NextAsync()
        {
            Assert.True(await navigated.WaitAsync(TimeSpan.FromSeconds(20)));
            return this.Last().View;
        }

        public void RequestNavigate(string regionName, string source)
        {
            Add((regionName, source));
            navigated.Release();
        }

        public void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback) => RequestNavigate(regionName, source);

        public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters) => RequestNavigate(regionName, source);

        public void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters) => RequestNavigate(regionName, source);
    }
}
