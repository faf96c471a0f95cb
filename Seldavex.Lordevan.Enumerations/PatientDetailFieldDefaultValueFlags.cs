/*
 * Bit flags combined with OR; Empty is zero, meaning no flags.
 */
using System;

namespace Seldavex.Lordevan.Enumerations
{
    [Flags]
    public enum PatientDetailFieldDefaultValueFlags
    {
        Empty = 0,
        Today = 1
    }
}
