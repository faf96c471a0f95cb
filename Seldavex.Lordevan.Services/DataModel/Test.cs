using System;
using System.IO;
using System.Xml.Serialization;
using Seldavex.Lordevan.Enumerations;
using Prism.Mvvm;

namespace Seldavex.Lordevan.DataModel
{
    /// <summary>
    /// One test of one ear as the device recorded it. RawData holds the device's result record,
    /// which the data parser of DeviceFamily turns into test details.
    /// </summary>
    public class Test : BindableBase
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Test));

        private bool isSelected;

        public int Id { get; set; }

        public Guid Guid { get; set; } = Guid.NewGuid();

        public DateTime Date { get; set; }

        public TestMethod Method { get; set; }

        public EarSide Side { get; set; }

        public ScreeningStage ScreeningStage { get; set; }

        public string Screener { get; set; }

        public string Facility { get; set; }

        public DeviceFamily DeviceFamily { get; set; }

        public string DeviceSerialNumber { get; set; }

        public bool IsIncomplete { get; set; }

        public bool IsExported { get; set; }

        public byte[] RawData { get; set; }

        [XmlIgnore]
        public PatientRecord PatientRecord { get; set; }

        [XmlIgnore]
        public bool IsSelected
        {
            get => isSelected;
            set => SetProperty(ref isSelected, value);
        }

        /// <summary>
        /// A copy that shares nothing that can be changed with this test, so it can be edited and
        /// thrown away. It belongs to the same patient and has no listeners.
        /// </summary>
        public Test DeepCopy()
        {
            using var stream = new MemoryStream();
            Serializer.Serialize(stream, this);
            stream.Position = 0;
            var copy = (Test)Serializer.Deserialize(stream);
            copy.PatientRecord = PatientRecord;
            copy.IsSelected = IsSelected;
            return copy;
        }
    }
}
