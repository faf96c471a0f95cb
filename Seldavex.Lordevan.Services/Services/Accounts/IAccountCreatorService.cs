/*
 * Declares one operation that creates permissions, or resets them if they already exist.
 */
namespace Seldavex.Lordevan.Services.Accounts
{
    public interface IAccountCreatorService
    {
        void CreateOrResetPermissions();
    }
}
