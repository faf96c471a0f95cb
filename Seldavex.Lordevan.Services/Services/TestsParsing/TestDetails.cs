using System.Collections.Generic;

namespace Seldavex.Lordevan.Services.TestsParsing
{
    /// <summary>
    /// What the test screens and the detailed report show of one test beyond its record: the
    /// outcome, the protocol and named values; the test screen also shows, for OAE tests, the
    /// result per frequency.
    /// </summary>
    public class TestDetails
    {
        /// <summary>
        /// The outcome as the device reports it, e.g. "PASS" or "REFER".
        /// </summary>
        public string Result { get; set; }

        public string ProtocolName { get; set; }

        /// <summary>
        /// Further values in the order they are shown, e.g. ("Duration", "12 s").
        /// </summary>
        public List<TestDetailItem> Items { get; set; } = new List<TestDetailItem>();

        /// <summary>
        /// One row per measured frequency (DPOAE and TEOAE); empty for ABR.
        /// </summary>
        public List<FrequencyResult> Frequencies { get; set; } = new List<FrequencyResult>();

        /// <summary>
        /// For a test of both ears taken together, the details of each ear; null otherwise.
        /// </summary>
        public TestDetails Left { get; set; }

        public TestDetails Right { get; set; }
    }

    public class TestDetailItem
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    public class FrequencyResult
    {
        /// <summary>
        /// In kHz.
        /// </summary>
        public double Frequency { get; set; }

        /// <summary>
        /// Emission level in dB SPL.
        /// </summary>
        public double SignalLevel { get; set; }

        /// <summary>
        /// Noise level in dB SPL.
        /// </summary>
        public double NoiseLevel { get; set; }

        public bool IsPassed { get; set; }
    }
}
