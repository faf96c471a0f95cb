namespace Seldavex.Lordevan.Devices.DeviceInterface.Info
{
    /// <summary>
    /// One named value of a device protocol or test, with the unit it is given in.
    /// </summary>
    public class InformationItem
    {
        public InformationDescription Description { get; set; }

        public string Value { get; set; }

        public InformationUnit Unit { get; set; }
    }

    public enum InformationDescription
    {
        Stimulus,
        Duration,
        Repetitions,
        ClickAmp,
        AnalysisWindow,
        MaxSNRFrequencies,
        FrequencyF1F2,
        LevelRatio,
        F1F2LevelAtControlFrequencyBand,
        StimDurationForTubePhantomTest
    }

    public enum InformationUnit
    {
        None,
        µs,
        us,
        Number,
        dB,
        peSPL
    }
}
