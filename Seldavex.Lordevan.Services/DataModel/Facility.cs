/*
 * A pick-list entry for a test location that adds three location flags to the code/text entry.
 * Each setter assigns its value and then calls OnPropertyChanged even when the value is unchanged.
 */
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.DataModel
{
    /// <summary>
    /// A place where tests are taken. Its name is the code/text entry's Text.
    /// </summary>
    public class Facility : CodeTextBase
    {
        private bool isHomeVisit;
        private bool isInpatient;
        private bool isOutpatient;

        /// <summary>
        /// Has no setter or backing field and reads Text each time.
        /// </summary>
        public string Name => Text;

        /// <summary>
        /// The three flags are independent, and nothing here limits how many are set.
        /// </summary>
        public bool IsHomeVisit
        {
            get => isHomeVisit;
            set
            {
                isHomeVisit = value;
                OnPropertyChanged();
            }
        }

        public bool IsInpatient
        {
            get => isInpatient;
            set
            {
                isInpatient = value;
                OnPropertyChanged();
            }
        }

        public bool IsOutpatient
        {
            get => isOutpatient;
            set
            {
                isOutpatient = value;
                OnPropertyChanged();
            }
        }
    }
}
