/*
 * Keeps one stored export switch, whether incomplete tests are left out, behind a bindable
 * property whose value lives in a Data object held by a PersistentObject over the injected store.
 */
using Prism.Mvvm;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Services.Export
{
    /// <summary>
    /// The stored export options that are not chosen per export: whether the automatic export
    /// leaves out incomplete tests.
    /// </summary>
    public class ExportSettingsService : BindableBase
    {
        private readonly PersistentObject<Data> settings;

        public ExportSettingsService(IPersistent<Data> persistent)
        {
            settings = new PersistentObject<Data>(persistent);
        }

        public bool AreIncompleteTestsExcluded
        {
            get => settings.Object.AreIncompleteTestsExcluded;
            set
            {
                settings.Object.AreIncompleteTestsExcluded = value;
                // The Data object raises its own change notice on itself, so the service raises
                // one as well for code bound to the service.
                RaisePropertyChanged();
            }
        }

        public class Data : BindableBase
        {
            private bool areIncompleteTestsExcluded;

            public bool AreIncompleteTestsExcluded
            {
                get => areIncompleteTestsExcluded;
                set => SetProperty(ref areIncompleteTestsExcluded, value);
            }
        }
    }
}
