/*
 * Records field-level changes of patients and tests in the database log under one category, and
 * reads, pages and deletes those entries. LogChanges flattens the old and new objects by
 * reflection into entries keyed by type and property name, and pairs them by key. It keeps only
 * keys whose text differs, stamps each with entity, label, ids and current user, and writes them
 * in one call. Queries read every entry of the category, then filter, sort and page in memory.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using IA.Atlas.Adapter;
using Seldavex.Lordevan.Atlas.Extensions;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;

namespace Seldavex.Lordevan.Atlas
{
    public interface IAuditLogService
    {
        /// <summary>
        /// Logs each value that differs between the old and the new patient or test (a new, empty
        /// one standing for the side that is missing at a creation or deletion).
        /// </summary>
        void LogChanges(string patientId, int? testId, object oldItem, object newItem, string label);

        long GetPatientLogCount(bool includePatientChanges, bool includeTestChanges, string patientId, string testId,
            DateTime? minDateTime, DateTime? maxDateTime);

        List<AuditLogInformation> GetPatientLogs(bool includePatientChanges, bool includeTestChanges, string patientId, string testId,
            DateTime? minDateTime, DateTime? maxDateTime, AuditLogSortProperty sortProperty, SortOrder sortOrder, int skip, int take);

        void DeleteLogEntries(IEnumerable<string> ids);
    }

    /// <summary>
    /// The audit trail of patient and test changes, kept in the database log.
    /// </summary>
    public class AuditLogService : IAuditLogService
    {
        public const string PatientEntity = "Patient";
        public const string TestEntity = "Test";
        private const string Category = "AuditLog";

        private readonly IDbLog dbLog;
        private readonly IAtlasAdapter adapter;

        public AuditLogService(IDbLog dbLog, IAtlasAdapter adapter)
        {
            this.dbLog = dbLog;
            this.adapter = adapter;
        }

        public void LogChanges(string patientId, int? testId, object oldItem, object newItem, string label)
        {
            // Keys are DataType.Property, so a risk factor described X gives RiskFactor.X, and a
            // risk factor and a property sharing a name stay apart.
            var oldValues = ValuesByKey(oldItem);
            var newValues = ValuesByKey(newItem);
            // Null when there is no current user; the entries then carry no user.
            var user = adapter.CurrentUser?.Name;
            var entries = oldValues.Keys.Union(newValues.Keys).Select(key =>
            {
                oldValues.TryGetValue(key, out var oldValue);
                newValues.TryGetValue(key, out var newValue);
                // Each side's value text sits in NewValue, as ValuesOf writes it. The entry from
                // the new side is reused when present, else the old one. Example: a Boolean
                // changed from true to false gives OldValue True and NewValue False and is kept. A
                // key missing on one side compares against an empty string.
                var value = newValue ?? oldValue;
                value.OldValue = oldValue?.NewValue ?? string.Empty;
                value.NewValue = newValue?.NewValue ?? string.Empty;
                return value;
            }).Where(e => e.OldValue != e.NewValue).ToList();
            foreach (var entry in entries)
            {
                // A test id decides the entity, so patient changes must pass a null testId.
                entry.Entity = testId.HasValue ? TestEntity : PatientEntity;
                entry.Label = label;
                entry.PatientId = patientId;
                entry.TestId = testId?.ToString(CultureInfo.InvariantCulture);
                entry.User = user;
            }

            // Called even when nothing changed, with an empty list.
            dbLog.Write(Category, entries);
        }

        public long GetPatientLogCount(bool includePatientChanges, bool includeTestChanges, string patientId, string testId,
            DateTime? minDateTime, DateTime? maxDateTime)
        {
            return Find(includePatientChanges, includeTestChanges, patientId, testId, minDateTime, maxDateTime).LongCount();
        }

        /// <summary>
        /// The matching entries in the given order (oldest first among equals), skip and take
        /// giving the page.
        /// </summary>
        public List<AuditLogInformation> GetPatientLogs(bool includePatientChanges, bool includeTestChanges, string patientId, string testId,
            DateTime? minDateTime, DateTime? maxDateTime, AuditLogSortProperty sortProperty, SortOrder sortOrder, int skip, int take)
        {
            // Keys are boxed to object so one variable can hold both string and DateTime
            // selectors; any other sort property sorts by creation time.
            Func<AuditLogInformation, object> key;
            switch (sortProperty)
            {
                case AuditLogSortProperty.Entity:
                    key = e => e.Entity;
                    break;
                case AuditLogSortProperty.PatientId:
                    key = e => e.PatientId;
                    break;
                case AuditLogSortProperty.TestId:
                    key = e => e.TestId;
                    break;
                case AuditLogSortProperty.User:
                    key = e => e.User;
                    break;
                case AuditLogSortProperty.ChangeSet:
                    key = e => e.Label;
                    break;
                default:
                    key = e => e.CreateDate;
                    break;
            }

            var entries = Find(includePatientChanges, includeTestChanges, patientId, testId, minDateTime, maxDateTime);
            // Both orderings are stable and Find keeps the log's oldest-first order, so equal keys
            // stay oldest first in either direction.
            var sorted = sortOrder == SortOrder.Descending ? entries.OrderByDescending(key) : entries.OrderBy(key);
            // For example, skip 20 and take 10 give the 21st to 30th matching entries.
            return sorted.Skip(skip).Take(take).ToList();
        }

        public void DeleteLogEntries(IEnumerable<string> ids)
        {
            dbLog.Delete(ids);
        }

        private IEnumerable<AuditLogInformation> Find(bool includePatientChanges, bool includeTestChanges, string patientId, string testId,
            DateTime? minDateTime, DateTime? maxDateTime)
        {
            // All entries of the category are read and deserialized before filtering. && binds
            // tighter than ||, so the entity clause is one group, and with both include flags
            // false nothing matches. Empty ids match any entry, and both time bounds are
            // inclusive.
            return dbLog.Read<AuditLogInformation>(Category).Where(e =>
                (includePatientChanges && e.Entity == PatientEntity || includeTestChanges && e.Entity == TestEntity)
                && (string.IsNullOrEmpty(patientId) || e.PatientId == patientId)
                && (string.IsNullOrEmpty(testId) || e.TestId == testId)
                && (minDateTime == null || e.CreateDate >= minDateTime)
                && (maxDateTime == null || e.CreateDate <= maxDateTime));
        }

        private static Dictionary<string, AuditLogInformation> ValuesByKey(object item)
        {
            // When two values share a key, as two risk factors with the same description do, only
            // the first is kept.
            return ValuesOf(item).GroupBy(v => v.DataType + "." + v.Property).ToDictionary(g => g.Key, g => g.First());
        }

        /// <summary>
        /// The simple values of a patient (with its additional information and risk factors) or of
        /// a test, each as an entry holding the value in NewValue. Keys and UI state are left out.
        /// </summary>
        private static IEnumerable<AuditLogInformation> ValuesOf(object item)
        {
            foreach (var property in item.GetType().GetProperties())
            {
                // Matching by name and by the inherited XmlIgnore attribute skips any property
                // named Id or Guid on every type, nested additional information included.
                if (property.Name == "Id" || property.Name == "Guid" || property.IsDefined(typeof(XmlIgnoreAttribute), true))
                {
                    continue;
                }

                var value = property.GetValue(item);
                // Nullable types are unwrapped, so an int? property logs with DataType Int32, just
                // like an int.
                var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                if (value is AdditionalInformation additionalInformation)
                {
                    // Additional information is flattened into the same key space as the patient's
                    // own properties.
                    foreach (var additionalValue in ValuesOf(additionalInformation))
                    {
                        yield return additionalValue;
                    }
                }
                else if (value is IEnumerable<RiskFactor> riskFactors)
                {
                    foreach (var riskFactor in riskFactors)
                    {
                        yield return new AuditLogInformation { Property = riskFactor.Description, DataType = nameof(RiskFactor), NewValue = riskFactor.IsRisk.ToString() };
                    }
                }
                else if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime))
                {
                    // Convert.ToString returns an empty string for null, so a null string or an
                    // empty DateTime? logs as empty text.
                    var text = value is DateTime dateTime ? dateTime.ToISO8601String() : Convert.ToString(value, CultureInfo.InvariantCulture);
                    yield return new AuditLogInformation { Property = property.Name, DataType = type.Name, NewValue = text ?? string.Empty };
                }
            }
        }
    }
}
