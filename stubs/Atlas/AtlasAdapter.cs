// Stand-in for IA.Atlas.Adapter, the host database platform's client for one application: its
// patients, sessions (tests), settings, logs, users and examiners, kept by AtlasStore.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IA.Atlas.Interface;

namespace IA.Atlas.Adapter
{
    public delegate void ActionInvokedEventHandler(object sender, ApplicationAction action, string[] arguments);

    public interface IAtlasAdapter
    {
        /// <summary>
        /// Raised when the host asks the application to do something.
        /// </summary>
        event ActionInvokedEventHandler ActionInvoked;

        string ApplicationId { get; }
        IAtlasService Service { get; }
        AtlasUser CurrentUser { get; }
        Task LogOut();
        void ClearCache();

        IList<AtlasPatient> GetPatients();
        AtlasPatient GetPatient(int id);
        int AddPatient(AtlasPatient patient);
        void UpdatePatient(AtlasPatient patient);
        void DeletePatient(int id);

        IList<AtlasSession> GetSessions();
        IList<AtlasSession> GetSessions(int patientKey);
        int AddSession(AtlasSession session);
        void UpdateSession(AtlasSession session);
        void DeleteSession(int id);

        /// <summary>
        /// The application's setting under the key, or null when none is stored.
        /// </summary>
        string GetSetting(string key);
        void SetSetting(string key, string value);

        void AddLogEntries(IEnumerable<AtlasLogEntry> entries);
        IList<AtlasLogEntry> GetLogEntries(string category);
        void DeleteLogEntries(IEnumerable<Guid> ids);

        IList<AtlasUser> GetUsers();
        int AddUser(AtlasUser user);
        void UpdateUser(AtlasUser user);
        IList<AtlasExaminer> GetExaminers();
        int AddExaminer(AtlasExaminer examiner);
        IList<AtlasPermissionGroup> GetPermissionGroups();

        /// <summary>
        /// Adds the group, or replaces the one with the same name.
        /// </summary>
        void SavePermissionGroup(AtlasPermissionGroup group);
    }

    public class AtlasAdapter : IAtlasAdapter
    {
        private readonly AtlasStore store = new AtlasStore();
        private bool isLoggedOut;

        public AtlasAdapter(string applicationId)
        {
            ApplicationId = applicationId;
            Service = new AtlasService(this);
        }

#pragma warning disable 67 // Raised by the host program, which the stand-in does not rebuild.
        public event ActionInvokedEventHandler ActionInvoked;
#pragma warning restore 67

        public string ApplicationId { get; }

        public IAtlasService Service { get; }

        public AtlasUser CurrentUser => GetUsers().FirstOrDefault(u => u.Id == Service.CurrentUserId);

        /// <summary>
        /// Ends the session of this adapter; sign-on is the host's, so nobody is signed on here
        /// again until the next start.
        /// </summary>
        public Task LogOut()
        {
            isLoggedOut = true;
            return Task.CompletedTask;
        }

        public void ClearCache() => store.ClearCache();

        public IList<AtlasPatient> GetPatients() => store.Read(d => d.Patients.Select(p => p.Copy<AtlasPatient>()).ToList());

        public AtlasPatient GetPatient(int id) => store.Read(d => d.Patients.FirstOrDefault(p => p.Id == id)?.Copy<AtlasPatient>());

        public int AddPatient(AtlasPatient patient) => store.Write(d => Add(d, d.Patients, patient, p => p.Updated = DateTime.Now));

        public void UpdatePatient(AtlasPatient patient) => store.Write(d => Replace(d.Patients, patient, p => p.Updated = DateTime.Now));

        /// <summary>
        /// The patient's sessions go with it.
        /// </summary>
        public void DeletePatient(int id)
        {
            store.Write(d =>
            {
                d.Patients.RemoveAll(p => p.Id == id);
                d.Sessions.RemoveAll(s => s.PatientKey == id);
            });
        }

        public IList<AtlasSession> GetSessions() => store.Read(d => d.Sessions.Select(s => s.Copy<AtlasSession>()).ToList());

        public IList<AtlasSession> GetSessions(int patientKey) =>
            store.Read(d => d.Sessions.Where(s => s.PatientKey == patientKey).Select(s => s.Copy<AtlasSession>()).ToList());

        public int AddSession(AtlasSession session)
        {
            return store.Write(d =>
            {
                if (d.Patients.All(p => p.Id != session.PatientKey))
                {
                    throw new KeyNotFoundException($"No patient with id {session.PatientKey}.");
                }

                return Add(d, d.Sessions, session, s => s.Updated = DateTime.Now);
            });
        }

        public void UpdateSession(AtlasSession session) => store.Write(d => Replace(d.Sessions, session, s => s.Updated = DateTime.Now));

        public void DeleteSession(int id) => store.Write(d => { d.Sessions.RemoveAll(s => s.Id == id); });

        public string GetSetting(string key) => store.Read(d => FindSetting(d, key)?.Value);

        public void SetSetting(string key, string value)
        {
            store.Write(d =>
            {
                var setting = FindSetting(d, key);
                if (setting == null)
                {
                    setting = new AtlasSetting { ApplicationId = ApplicationId, Key = key };
                    d.Settings.Add(setting);
                }

                setting.Value = value;
            });
        }

        /// <summary>
        /// Stamps each entry with a new id and the time.
        /// </summary>
        public void AddLogEntries(IEnumerable<AtlasLogEntry> entries)
        {
            store.Write(d =>
            {
                foreach (var entry in entries)
                {
                    var added = entry.Copy();
                    added.Id = Guid.NewGuid();
                    added.Created = DateTime.Now;
                    d.LogEntries.Add(added);
                }
            });
        }

        public IList<AtlasLogEntry> GetLogEntries(string category) =>
            store.Read(d => d.LogEntries.Where(e => e.Category == category).Select(e => e.Copy()).ToList());

        public void DeleteLogEntries(IEnumerable<Guid> ids)
        {
            var deleted = new HashSet<Guid>(ids);
            store.Write(d => { d.LogEntries.RemoveAll(e => deleted.Contains(e.Id)); });
        }

        public IList<AtlasUser> GetUsers() => store.Read(d => d.Users.Select(u => u.Copy<AtlasUser>()).ToList());

        public int AddUser(AtlasUser user) => store.Write(d => Add(d, d.Users, user));

        public void UpdateUser(AtlasUser user) => store.Write(d => Replace(d.Users, user));

        public IList<AtlasExaminer> GetExaminers() => store.Read(d => d.Examiners.Select(e => e.Copy<AtlasExaminer>()).ToList());

        public int AddExaminer(AtlasExaminer examiner) => store.Write(d => Add(d, d.Examiners, examiner));

        public IList<AtlasPermissionGroup> GetPermissionGroups() => store.Read(d => d.PermissionGroups.ToList());

        public void SavePermissionGroup(AtlasPermissionGroup group)
        {
            store.Write(d =>
            {
                d.PermissionGroups.RemoveAll(g => g.Name == group.Name);
                d.PermissionGroups.Add(group);
            });
        }

        private AtlasSetting FindSetting(AtlasData data, string key) =>
            data.Settings.FirstOrDefault(s => s.ApplicationId == ApplicationId && s.Key == key);

        /// <summary>
        /// Stores a copy of the record under a new id, stamped by stamp, and returns the id.
        /// </summary>
        private static int Add<T>(AtlasData data, List<T> records, T record, Action<T> stamp = null) where T : AtlasRecord
        {
            var added = record.Copy<T>();
            added.Id = data.NextId();
            stamp?.Invoke(added);
            records.Add(added);
            return added.Id;
        }

        /// <summary>
        /// Puts a copy of the record, stamped by stamp, in place of the stored one with its id.
        /// </summary>
        private static void Replace<T>(List<T> records, T record, Action<T> stamp = null) where T : AtlasRecord
        {
            var index = records.FindIndex(r => r.Id == record.Id);
            if (index < 0)
            {
                throw new KeyNotFoundException($"No {typeof(T).Name} with id {record.Id}.");
            }

            var replaced = record.Copy<T>();
            stamp?.Invoke(replaced);
            records[index] = replaced;
        }

        private class AtlasService : IAtlasService, IAtlasServiceSettings
        {
            private readonly AtlasAdapter adapter;

            public AtlasService(AtlasAdapter adapter)
            {
                this.adapter = adapter;
            }

            public int CurrentUserId => adapter.isLoggedOut ? 0 : adapter.store.Read(d => d.CurrentUserId);

            public string DsnString => string.Empty;

            public string DsnAdminString => string.Empty;

            public T GetInterface<T>() where T : class => this as T;
        }
    }
}
