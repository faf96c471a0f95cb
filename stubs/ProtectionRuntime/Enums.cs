// Stand-in for the copy-protection runtime's status and tamper-source values, as the protected code
// names them.
namespace ResponseActions
{
    public enum LicenseStatus
    {
        Revoked,
        Blocked
    }
}

namespace TamperDetection
{
    public enum TamperSource
    {
        HDD,
        ExternalAssembly
    }
}
