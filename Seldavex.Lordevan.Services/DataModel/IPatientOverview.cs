using System;
using Seldavex.Lordevan.Enumerations;

namespace Seldavex.Lordevan.DataModel
{
    /// <summary>
    /// What patient lists, searches and merge dialogs show of a patient.
    /// </summary>
    public interface IPatientOverview
    {
        int Id { get; }

        string PatientId { get; }

        bool IsSelected { get; set; }

        string LastName { get; }

        string FirstName { get; }

        Gender Gender { get; }

        DateTime BirthDate { get; }

        string TimeOfBirth { get; }

        AdditionalInformation AdditionalInformation { get; }
    }
}
