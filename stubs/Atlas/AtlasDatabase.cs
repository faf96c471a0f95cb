// Stand-in for IA.Database.AtlasDatabase, the host database platform's entry point. The real
// platform signs a user on and hosts the application; here the signed-on user is the store's one
// enabled user with full rights, and the host raises no events.
using System.Linq;
using IA.Atlas.Adapter;
using IA.Atlas.Interface;
using SELDAVEX.Common.DatabaseInterface;

namespace IA.Database.AtlasDatabase
{
    public static class AtlasDatabase
    {
        public static IDatabase Instance { get; private set; }

        public static IAtlasAdapter Adapter { get; private set; }

        public static IPermissions Permissions { get; private set; }

        /// <summary>
        /// Connects the application with the given id to the platform's store.
        /// </summary>
        public static void Create(string applicationId)
        {
            var adapter = new AtlasAdapter(applicationId);
            Adapter = adapter;
            Permissions = new Permissions(adapter);
            Instance = new DatabaseInstance(adapter);
        }

        private class DatabaseInstance : IDatabase
        {
            private readonly IAtlasAdapter adapter;

            public DatabaseInstance(IAtlasAdapter adapter)
            {
                this.adapter = adapter;
            }

#pragma warning disable 67 // Raised by the host program, which the stand-in does not rebuild.
            public event System.Action<bool> LogonStatusChanged;
            public event System.Action PrepareSwitchPatient;
#pragma warning restore 67

            public bool AllowSwitchPatient { get; set; } = true;

            public bool HasData { get; set; }

            public IExaminer SelectedExaminer =>
                adapter.GetExaminers().FirstOrDefault(e => e.UserId == adapter.Service.CurrentUserId);

            /// <summary>
            /// Every change is written when it is made, so nothing is left to close.
            /// </summary>
            public void Disconnect()
            {
            }
        }
    }
}
