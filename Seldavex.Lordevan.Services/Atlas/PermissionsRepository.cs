using IA.Atlas.Adapter;
using IA.Atlas.Interface;

namespace Seldavex.Lordevan.Atlas
{
    public interface IPermissionsRepository
    {
        /// <summary>
        /// Creates the permission group, or resets the rights of the existing one, to the given
        /// rights on everything.
        /// </summary>
        void Save(string groupName, bool create, bool read, bool update, bool delete);
    }

    /// <summary>
    /// The program's permission groups in the host database platform.
    /// </summary>
    public class PermissionsRepository : IPermissionsRepository
    {
        public const string AdministratorsGroup = "Administrators";
        public const string UsersGroup = "Users";

        private readonly IAtlasAdapter adapter;

        public PermissionsRepository(IAtlasAdapter adapter)
        {
            this.adapter = adapter;
        }

        public void Save(string groupName, bool create, bool read, bool update, bool delete)
        {
            var group = new AtlasPermissionGroup { Name = groupName };
            group.Permissions.Add(new AtlasPermission { Object = PermissionObject.All, Create = create, Read = read, Update = update, Delete = delete });
            adapter.SavePermissionGroup(group);
        }
    }
}
