/*
 * Holds the user's consent to usage statistics as a bindable, XML-serializable setting that raises
 * PropertyChanged only when the value really changes.
 */
using System.Xml.Serialization;
using DRATELIO.Common.Tracking.Wpf;

namespace Seldavex.Lordevan.Utilities {
    [XmlType("Settings")]
    public class LocalSettings : ViewModelBase {
        private bool allowUsageStatistics;
        public bool AllowUsageStatistics {
            get { return allowUsageStatistics; }
            set {
                if (value == allowUsageStatistics)
                    return;

                // Turning statistics off reports a tracking event before the field changes;
                // turning them on reports nothing.
                if (!value) {
                    Tracker.Instance.TrackEvent("TOGGLE", "LocalSettings", "Tracking DISABLED");
                }

                allowUsageStatistics = value;
                OnPropertyChanged(nameof(AllowUsageStatistics));
            }
        }
    }
}
