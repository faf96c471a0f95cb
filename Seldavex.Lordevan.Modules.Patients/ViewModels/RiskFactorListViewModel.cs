/*
 * Rebuilds the risk factor rows for the selected patient whenever
 * PatientRecordService.SelectedPatientRecord changes; until the first change, RiskFactors stays
 * null. Each factor stored on the record becomes a row with opposite IsRisk and IsNotRisk. Each
 * configured description not yet used becomes a row with neither flag set. The rows are then
 * sorted ordinally by description.
 */
namespace Seldavex.Lordevan.Modules.Patients.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;
    using Seldavex.Lordevan.DataModel;
    using Seldavex.Lordevan.Services.Patients;
    using Seldavex.Lordevan.Utilities;

    internal class RiskFactorListViewModel : ViewModelBase
    {
        private readonly ListService<RiskFactorDescription> riskFactorDescriptionListService;
        private IList<RiskFactorViewModel> riskFactors;
        private PropertyObserver<PatientRecordService> recordObserver;

        public RiskFactorListViewModel(PatientRecordService patientRecordService, ListService<RiskFactorDescription> riskFactorDescriptionListService)
        {
            this.riskFactorDescriptionListService = riskFactorDescriptionListService;

            recordObserver = new PropertyObserver<PatientRecordService>(patientRecordService)
                .RegisterHandler(service => service.SelectedPatientRecord, SelectedPatientRecordChanged);
        }

        public IList<RiskFactorViewModel> RiskFactors
        {
            get
            {
                return riskFactors;
            }

            private set
            {
                if (Equals(value, riskFactors))
                {
                    return;
                }

                riskFactors = value;

                this.OnPropertyChanged();
            }
        }

        private void SelectedPatientRecordChanged(PatientRecordService patientRecordService)
        {
            // Cleared first, so the view shows no rows until the rebuilt list is assigned at the
            // end.
            RiskFactors = null;
            var models = new List<RiskFactorViewModel>();

            var descriptions =
                riskFactorDescriptionListService.Items.Select(description => description.Text).ToList();

            // A null record, null AdditionalInformation or null RiskFactors yields only the
            // unanswered description rows.
            if (patientRecordService.SelectedPatientRecord?.AdditionalInformation?.RiskFactors != null)
            {
                foreach (var riskFactor in patientRecordService.SelectedPatientRecord.AdditionalInformation.RiskFactors)
                {
                    models.Add(new RiskFactorViewModel
                    {
                        Description = riskFactor.Description,
                        IsRisk = riskFactor.IsRisk,
                        IsNotRisk = !riskFactor.IsRisk
                    });

                    // Removes only the first matching text, so a stored description missing from
                    // the configured list still gets its own row. For example, with configured A,
                    // B and C and stored B=true, the rows are A (neither), B (risk) and C
                    // (neither).
                    descriptions.Remove(riskFactor.Description);
                }
            }

            models.AddRange(descriptions.Select(description => new RiskFactorViewModel { Description = description }).ToList());

            // An ordinal comparison orders by character code, so for example "Zoster" sorts before
            // "asthma".
            models.Sort((model1, model2) => string.CompareOrdinal(model1.Description, model2.Description));

            RiskFactors = models;
        }
    }
}
