using IA.Atlas.Interface;

namespace Seldavex.Lordevan.Services.Accounts
{
    /// <summary>
    /// Reads the account's rights from the host platform's permissions on each call, so a change
    /// of rights applies at once. Creating, changing and deleting patients and tests follow the
    /// create, update and delete rights; the tests segment needs the read right; configuration
    /// and devices change the site's settings, so they need the update right; administration
    /// needs every right.
    /// </summary>
    public class AccountVerifierService : IAccountVerifierService
    {
        private readonly IPermissions permissions;

        public AccountVerifierService(IPermissions permissions)
        {
            this.permissions = permissions;
        }

        public bool CanCreatePatient => permissions.HasCreate(PermissionObject.All);

        public bool CanEditPatients => permissions.HasUpdate(PermissionObject.All);

        public bool CanDeletePatients => permissions.HasDelete(PermissionObject.All);

        public bool CanEditTests => permissions.HasUpdate(PermissionObject.All);

        public bool CanDeleteTests => permissions.HasDelete(PermissionObject.All);

        public bool CanAccessTestsSegment => permissions.HasRead(PermissionObject.All);

        public bool CanAccessConfigurationSegment => permissions.HasUpdate(PermissionObject.All);

        public bool CanAccessDevicesSegment => permissions.HasUpdate(PermissionObject.All);

        public bool CanAccessAdministrationSegment =>
            permissions.HasCreate(PermissionObject.All) && permissions.HasRead(PermissionObject.All)
            && permissions.HasUpdate(PermissionObject.All) && permissions.HasDelete(PermissionObject.All);
    }
}
