// Stand-in for IA.Atlas.Adapter.Permissions: the signed-on user's rights, read from the permission
// group the platform's store gives the user.
using System;
using System.Linq;
using IA.Atlas.Interface;

namespace IA.Atlas.Adapter
{
    public class Permissions : IPermissions
    {
        private readonly IAtlasAdapter adapter;

        public Permissions(IAtlasAdapter adapter)
        {
            this.adapter = adapter;
        }

        public bool HasCurrentUserPermissionGroup() => CurrentGroup() != null;

        public bool HasCreate(PermissionObject permissionObject) => Has(permissionObject, p => p.Create);

        public bool HasRead(PermissionObject permissionObject) => Has(permissionObject, p => p.Read);

        public bool HasUpdate(PermissionObject permissionObject) => Has(permissionObject, p => p.Update);

        public bool HasDelete(PermissionObject permissionObject) => Has(permissionObject, p => p.Delete);

        private AtlasPermissionGroup CurrentGroup()
        {
            var user = adapter.CurrentUser;
            return user == null ? null : adapter.GetPermissionGroups().FirstOrDefault(g => g.Name == user.PermissionGroup);
        }

        private bool Has(PermissionObject permissionObject, Func<AtlasPermission, bool> right) =>
            CurrentGroup()?.Permissions.Any(p => (p.Object == permissionObject || p.Object == PermissionObject.All) && right(p)) ?? false;
    }
}
