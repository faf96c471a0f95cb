using System;
using FileHelpers;
using Seldavex.Lordevan.Services.Import;

namespace Seldavex.Lordevan.Services.Export.HiTrack
{
    /// <summary>
    /// One exported test: the patient's line of a HiTrack file followed by the test.
    /// </summary>
    [DelimitedRecord("\t")]
    public class HiTrackRecord : HiTrackImportFilePatient
    {
        [FieldConverter(ConverterKind.Date, "yyyy-MM-dd HH:mm")]
        public DateTime TestDate;
        /// <summary>L or R.</summary>
        public string Ear;
        /// <summary>TEOAE, DPOAE or ABR.</summary>
        public string Method;
        /// <summary>The outcome as the device reports it, e.g. PASS or REFER.</summary>
        public string Result;
        /// <summary>I (inpatient), O (outpatient) or empty.</summary>
        public string ScreeningStage;
        public string Screener;
        public string Facility;
        public string DeviceSerialNumber;
    }
}
