// Stand-in for the host database platform's contract types (IA.Atlas.Interface): the actions,
// permission objects and records the platform hands to its applications.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IA.Atlas.Interface
{
    public enum ApplicationAction
    {
        ShowOtoPcDialog
    }

    public enum PermissionObject
    {
        All
    }

    public interface IPermissions
    {
        bool HasCurrentUserPermissionGroup();
        bool HasCreate(PermissionObject permissionObject);
        bool HasRead(PermissionObject permissionObject);
        bool HasUpdate(PermissionObject permissionObject);
        bool HasDelete(PermissionObject permissionObject);
    }

    /// <summary>
    /// Connection strings of the platform's SQL Server. The stand-in has none, so both are empty.
    /// </summary>
    public interface IAtlasServiceSettings
    {
        string DsnString { get; }
        string DsnAdminString { get; }
    }

    public interface IAtlasService
    {
        int CurrentUserId { get; }

        /// <summary>
        /// Returns the service's implementation of T, or null when it offers none.
        /// </summary>
        T GetInterface<T>() where T : class;
    }

    public abstract class AtlasRecord
    {
        public int Id { get; set; }

        public T Copy<T>() where T : AtlasRecord => (T)MemberwiseClone();
    }

    public class AtlasPatient : AtlasRecord
    {
        public DateTime Updated { get; set; }

        /// <summary>
        /// The application's own data for the patient, as the application wrote it.
        /// </summary>
        public string Data { get; set; }
    }

    /// <summary>
    /// A session (a test) taken for a patient.
    /// </summary>
    public class AtlasSession : AtlasRecord
    {
        /// <summary>
        /// Id of the patient the session belongs to.
        /// </summary>
        public int PatientKey { get; set; }
        public DateTime Updated { get; set; }
        public string Data { get; set; }
    }

    public class AtlasUser : AtlasRecord
    {
        public string Name { get; set; }
        public string PermissionGroup { get; set; }
        public bool IsEnabled { get; set; }
    }

    public class AtlasExaminer : AtlasRecord, SELDAVEX.Common.DatabaseInterface.IExaminer
    {
        public int UserId { get; set; }
        public string Name { get; set; }
    }

    public class AtlasPermissionGroup
    {
        public string Name { get; set; }
        public List<AtlasPermission> Permissions { get; set; } = new List<AtlasPermission>();
    }

    public class AtlasPermission
    {
        public PermissionObject Object { get; set; }
        public bool Create { get; set; }
        public bool Read { get; set; }
        public bool Update { get; set; }
        public bool Delete { get; set; }
    }

    public class AtlasSetting
    {
        [XmlAttribute]
        public string ApplicationId { get; set; }
        [XmlAttribute]
        public string Key { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// An entry of the platform's log; Category tells the kinds apart and Data holds the
    /// application's own fields.
    /// </summary>
    public class AtlasLogEntry
    {
        public Guid Id { get; set; }
        public string Category { get; set; }
        public DateTime Created { get; set; }
        public string Data { get; set; }

        public AtlasLogEntry Copy() => (AtlasLogEntry)MemberwiseClone();
    }
}
