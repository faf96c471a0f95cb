using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Atlas.Licensing
{
    /// <summary>
    /// Registered by the Bootstrapper over the encrypted "LicenseInformation" setting; nothing
    /// calls it yet.
    /// </summary>
    public class LicenseInformationService
    {
        public LicenseInformationService(IPersistent<Data> persistent)
        {
        }

        public class Data
        {
        }
    }
}
