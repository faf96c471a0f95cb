using System.Linq;
using IA.Atlas.Adapter;
using IA.Atlas.Interface;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.DataModel;

namespace MigrationTool.Extensions
{
    /// <summary>
    /// The accounts of the earlier local installation as users (with their examiners) of the host
    /// database platform, found by name. Administrators join the program's administrators group,
    /// the other accounts its users group.
    /// </summary>
    internal static class AtlasAdapterExtensions
    {
        public static bool UserExists(this IAtlasAdapter adapter, Account account)
        {
            return adapter.GetUsers().Any(u => u.Name == account.AccountName);
        }

        public static void UpdateUserGroup(this IAtlasAdapter adapter, Account account)
        {
            var user = adapter.GetUsers().First(u => u.Name == account.AccountName);
            user.PermissionGroup = GroupOf(account);
            adapter.UpdateUser(user);
        }

        public static void AddUserAndExaminer(this IAtlasAdapter adapter, Account account)
        {
            var userId = adapter.AddUser(new AtlasUser { Name = account.AccountName, PermissionGroup = GroupOf(account), IsEnabled = true });
            adapter.AddExaminer(new AtlasExaminer { UserId = userId, Name = account.AccountName });
        }

        private static string GroupOf(Account account)
        {
            return account.IsAdministrator ? PermissionsRepository.AdministratorsGroup : PermissionsRepository.UsersGroup;
        }
    }
}
