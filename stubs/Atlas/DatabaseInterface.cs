// Stand-in for SELDAVEX.Common.DatabaseInterface, the host database platform's face towards the
// application it starts: logon state, patient switching and the examiner in use.
using System;

namespace SELDAVEX.Common.DatabaseInterface
{
    public interface IDatabase
    {
        /// <summary>
        /// Raised by the host when someone logs on (true) or off (false).
        /// </summary>
        event Action<bool> LogonStatusChanged;

        /// <summary>
        /// Raised by the host before it switches to another patient; handlers answer through
        /// AllowSwitchPatient and HasData.
        /// </summary>
        event Action PrepareSwitchPatient;

        bool AllowSwitchPatient { get; set; }

        bool HasData { get; set; }

        IExaminer SelectedExaminer { get; }

        void Disconnect();
    }

    public interface IExaminer
    {
        int Id { get; }
        int UserId { get; }
        string Name { get; }
    }
}
