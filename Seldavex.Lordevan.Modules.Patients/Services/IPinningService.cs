/*
 * Declares one operation that sets the pinned state of the selected patients from a boolean flag.
 */
using System.Windows;

namespace Seldavex.Lordevan.Modules.Patients.Services
{
    internal interface IPinningService
    {
        void SetPinnedStateToSelectedPatients(bool pin);
    }
}
