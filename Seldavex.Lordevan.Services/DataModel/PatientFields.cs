using System.Collections.Generic;
using Seldavex.Lordevan.Enumerations;
using Prism.Mvvm;

namespace Seldavex.Lordevan.DataModel
{
    /// <summary>
    /// The patient fields set on the device as a whole: the ones it shows and the ones it
    /// requires.
    /// </summary>
    public class PatientFields : BindableBase
    {
        public List<PatientFieldEnum> VisibleFields { get; set; } = new List<PatientFieldEnum>();

        public List<PatientFieldEnum> MandatoryFields { get; set; } = new List<PatientFieldEnum>();
    }
}
