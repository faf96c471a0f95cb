/*
 * Keeps two status strings and two integer progress values for a two-level progress display,
 * raising PropertyChanged on every real change so a bound view updates. Status text goes in
 * through the Report methods and reaches MainStatus and SubStatus only through the two Progress
 * instances, which deliver each report on the synchronization context captured when MultiProgress
 * was constructed. The integer values are set directly by callers, and their change notifications
 * fire on the calling thread.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MigrationTool.Annotations;

namespace MigrationTool
{
    public class MultiProgress : INotifyPropertyChanged
    {
        /// <summary>
        /// Each Progress captures SynchronizationContext.Current at construction, so the thread
        /// that creates MultiProgress decides where the status setters run.
        /// </summary>
        private readonly System.Progress<string> mainProgress = new System.Progress<string>();
        private readonly System.Progress<string> subProgress = new System.Progress<string>();

        private string mainStatus;
        private string subStatus;

        private int mainProgressValue;
        private int subProgressValue;

        public MultiProgress()
        {
            // These handlers are the only callers of the private setters, so MainStatus and
            // SubStatus change only through reported text.
            mainProgress.ProgressChanged += (sender, s) => MainStatus = s;
            subProgress.ProgressChanged += (sender, s) => SubStatus = s;
        }

        /// <summary>
        /// Report is an explicit interface member of Progress, hence the cast; delivery is posted,
        /// so MainStatus may not hold the new text yet when this returns.
        /// </summary>
        public void ReportMainProgress(string status)
        {
	        ((System.IProgress<string>) mainProgress).Report(status);
        }

        public void ReportSubProgress(string status)
        {
	        ((System.IProgress<string>) subProgress).Report(status);
        }

        public int SubProgressValue
        {
            get => subProgressValue;
            set
            {
                // Repeating the current value raises no PropertyChanged; for example, setting 50
                // twice notifies once.
                if (value == subProgressValue) return;
                subProgressValue = value;
                OnPropertyChanged();
            }
        }

        public int MainProgressValue
        {
            get => mainProgressValue;
            set
            {
                if (value == mainProgressValue) return;
                mainProgressValue = value;
                OnPropertyChanged();
            }
        }

        public string SubStatus
        {
            get => subStatus;
            private set
            {
                if (value == subStatus) return;
                subStatus = value;
                OnPropertyChanged();
            }
        }

        public string MainStatus
        {
            get => mainStatus;
            private set
            {
                if (value == mainStatus) return;
                mainStatus = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
