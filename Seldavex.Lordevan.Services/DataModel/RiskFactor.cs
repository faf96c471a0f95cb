namespace Seldavex.Lordevan.DataModel
{
    /// <summary>
    /// An answered risk factor of a patient: its description and whether it applies.
    /// </summary>
    public class RiskFactor
    {
        public string Description { get; set; }

        public bool IsRisk { get; set; }
    }
}
