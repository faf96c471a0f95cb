/*
 * Holds one risk factor row: a description plus separate risk and not-risk flags, with each setter
 * raising a change notification only when the value actually changes.
 */
namespace Seldavex.Lordevan.Modules.Patients.ViewModels
{
    using Seldavex.Lordevan.Utilities;

    internal class RiskFactorViewModel : ViewModelBase
    {
        private string description;
        private bool isRisk;
        private bool isNotRisk;

        /// <summary>
        /// Carries no change notification and is not assigned by RiskFactorListViewModel.
        /// </summary>
        public int Id { get; set; }

        public string Description
        {
            get
            {
                return description;
            }

            set
            {
                if (value == description)
                {
                    return;
                }

                description = value;

                this.OnPropertyChanged();
            }
        }

        public bool IsRisk
        {
            get
            {
                return isRisk;
            }

            set
            {
                if (value == isRisk)
                {
                    return;
                }

                isRisk = value;

                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Stored independently of IsRisk and nothing here keeps the two opposite; rows for
        /// unanswered descriptions have both false.
        /// </summary>
        public bool IsNotRisk
        {
            get
            {
                return isNotRisk;
            }

            set
            {
                if (value == isNotRisk)
                {
                    return;
                }

                isNotRisk = value;

                this.OnPropertyChanged();
            }
        }
    }
}
