/*
 * Exposes nine read-only flags, each answering whether one action on patients or tests, or entry
 * to one program segment, is allowed.
 */
namespace Seldavex.Lordevan.Services.Accounts
{
    /// <summary>
    /// What the signed-on account may do.
    /// </summary>
    public interface IAccountVerifierService
    {
        bool CanCreatePatient { get; }

        bool CanEditPatients { get; }

        bool CanDeletePatients { get; }

        bool CanEditTests { get; }

        bool CanDeleteTests { get; }

        bool CanAccessTestsSegment { get; }

        bool CanAccessConfigurationSegment { get; }

        bool CanAccessDevicesSegment { get; }

        bool CanAccessAdministrationSegment { get; }
    }
}
