using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Seldavex.Lordevan.Enumerations;
using Prism.Mvvm;

namespace Seldavex.Lordevan.DataModel
{
    /// <summary>
    /// A patient with all details and tests. Id is the store's key, PatientId the ID the user
    /// enters and Guid identifies the record across stores.
    /// </summary>
    public class PatientRecord : BindableBase, IPatientOverview
    {
        private bool isSelected;

        public int Id { get; set; }

        public Guid Guid { get; set; } = Guid.NewGuid();

        public string PatientId { get; set; }

        public string LastName { get; set; }

        public string FirstName { get; set; }

        public Gender Gender { get; set; }

        public DateTime BirthDate { get; set; }

        /// <summary>
        /// The time of day of the birth, as text (see the Atlas extensions ToTime and
        /// FromTimeToDateTime).
        /// </summary>
        public string TimeOfBirth { get; set; }

        public string Email { get; set; }

        public bool IsPinned { get; set; }

        /// <summary>
        /// Set when the record was just transferred from a device or another store.
        /// </summary>
        public bool IsJustTransferred { get; set; }

        public AdditionalInformation AdditionalInformation { get; set; } = new AdditionalInformation();

        public List<Test> Tests { get; set; } = new List<Test>();

        [XmlIgnore]
        public bool IsSelected
        {
            get => isSelected;
            set => SetProperty(ref isSelected, value);
        }
    }
}
