using System.Collections.Generic;
using Seldavex.Eris.Hardware;

namespace Seldavex.Lordevan.Devices.DeviceInterface
{
    /// <summary>
    /// The options switched on on a device and its mandatory and visible patient fields.
    /// </summary>
    public class DeviceConfiguration
    {
        public List<Option> EnabledOptions { get; set; } = new List<Option>();

        public List<PatientField> MandatoryFields { get; set; } = new List<PatientField>();

        public List<PatientField> VisibleFields { get; set; } = new List<PatientField>();
    }

    /// <summary>
    /// The pick lists a device offers on its patient and test forms.
    /// </summary>
    public enum DeviceList
    {
        Facilities,
        BirthFacilities,
        RiskFactors,
        Ethnicities,
        Physicians,
        NurseryTypes,
        Insurances
    }
}
