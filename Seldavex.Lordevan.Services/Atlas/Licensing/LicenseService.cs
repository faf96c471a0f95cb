namespace Seldavex.Lordevan.Atlas.Licensing
{
    public interface ILicenseService
    {
    }

    /// <summary>
    /// Registered by the Bootstrapper; nothing calls it yet.
    /// </summary>
    public class LicenseService : ILicenseService
    {
        public LicenseService(LicenseInformationService licenseInformationService)
        {
        }
    }
}
