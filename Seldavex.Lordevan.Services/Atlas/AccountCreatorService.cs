using Seldavex.Lordevan.Services.Accounts;

namespace Seldavex.Lordevan.Atlas
{
    /// <summary>
    /// Sets up the program's permission groups: administrators may do everything, users everything
    /// but delete.
    /// </summary>
    public class AccountCreatorService : IAccountCreatorService
    {
        private readonly IPermissionsRepository permissionsRepository;

        public AccountCreatorService(IPermissionsRepository permissionsRepository)
        {
            this.permissionsRepository = permissionsRepository;
        }

        public void CreateOrResetPermissions()
        {
            permissionsRepository.Save(PermissionsRepository.AdministratorsGroup, true, true, true, true);
            permissionsRepository.Save(PermissionsRepository.UsersGroup, true, true, true, false);
        }
    }
}
