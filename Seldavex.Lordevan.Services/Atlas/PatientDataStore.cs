using System;
using System.Collections.Generic;
using System.Linq;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;

namespace Seldavex.Lordevan.Atlas
{
    public interface IPatientDataStore
    {
        /// <summary>
        /// The patient with its tests, or null when there is none with the id.
        /// </summary>
        PatientRecord Read(int id);

        /// <summary>
        /// The patients whose PatientId is the given one.
        /// </summary>
        List<IPatientOverview> Query(string patientId);

        /// <summary>
        /// Stores a new patient with its tests and sets its Id. A transfer (from another store or
        /// a device) is labelled as such in the audit log.
        /// </summary>
        void Create(PatientRecord patientRecord, bool isTransfer);

        /// <summary>
        /// Stores the patient's own data; its tests are left as they are.
        /// </summary>
        void Update(PatientRecord patientRecord, bool isTransfer);

        void Delete(int id);

        /// <summary>
        /// Adds copies of the tests to the patient and returns how many were added; with
        /// skipExistingTests, a test the patient already has (same Guid) is left out.
        /// </summary>
        int AppendTests(int id, IList<Test> tests, bool isTransfer, bool skipExistingTests);

        /// <summary>
        /// Stores the changed test of its patient in place of the stored test with its Id.
        /// </summary>
        void UpdateTest(Test test);

        void DeleteTest(Test test);

        void SetPinnedPatient(int id);

        /// <summary>
        /// Whether patientId may become the PatientId of the record (null for none stored yet).
        /// </summary>
        PatientIdUpdateStatus ValidateNewPatientId(PatientRecord patientRecord, string patientId);

        /// <summary>
        /// The primary care providers the patients name, each once.
        /// </summary>
        IEnumerable<string> QueryPhysicians();
    }

    public class PatientUpdatedEventArgs : EventArgs
    {
        public PatientUpdatedEventArgs(PatientRecord patient)
        {
            Patient = patient;
        }

        public PatientRecord Patient { get; }
    }

    /// <summary>
    /// The patients and their tests in the host database platform. Every change is written to the
    /// audit log.
    /// </summary>
    public class PatientDataStore : IPatientDataStore
    {
        public const int MaxPatientIdLength = 50;

        private const string CreatedLabel = "Created";
        private const string UpdatedLabel = "Updated";
        private const string DeletedLabel = "Deleted";
        private const string TransferredLabel = "Transferred";

        private readonly IPatientRepository patientRepository;
        private readonly ISessionRepository sessionRepository;
        private readonly IAuditLogService auditLogService;

        public PatientDataStore(IPatientRepository patientRepository, ISessionRepository sessionRepository, IAuditLogService auditLogService)
        {
            this.patientRepository = patientRepository;
            this.sessionRepository = sessionRepository;
            this.auditLogService = auditLogService;
        }

        private readonly SubscriberContextEvent<EventHandler<PatientUpdatedEventArgs>> patientUpdated = new SubscriberContextEvent<EventHandler<PatientUpdatedEventArgs>>();

        /// <summary>
        /// Raised when a stored patient or its tests changed, to each handler through the
        /// synchronization context it subscribed on.
        /// </summary>
        public event EventHandler<PatientUpdatedEventArgs> PatientUpdated
        {
            add => patientUpdated.Add(value);
            remove => patientUpdated.Remove(value);
        }

        public PatientRecord Read(int id)
        {
            var patientRecord = patientRepository.Read(id);
            if (patientRecord != null)
            {
                patientRecord.Tests = sessionRepository.Read(id);
                patientRecord.Tests.ForEach(t => t.PatientRecord = patientRecord);
            }

            return patientRecord;
        }

        public List<IPatientOverview> Query(string patientId)
        {
            return patientRepository.ReadAll().Where(p => p.PatientId == patientId).ToList<IPatientOverview>();
        }

        public List<IPatientOverview> Query(Guid guid)
        {
            return patientRepository.ReadAll().Where(p => p.Guid == guid).ToList<IPatientOverview>();
        }

        public void Create(PatientRecord patientRecord, bool isTransfer)
        {
            var label = isTransfer ? TransferredLabel : CreatedLabel;
            patientRepository.Create(patientRecord);
            auditLogService.LogChanges(patientRecord.PatientId, null, new PatientRecord(), patientRecord, label);
            foreach (var test in patientRecord.Tests)
            {
                AddTest(patientRecord, test, label);
            }
        }

        public void Update(PatientRecord patientRecord, bool isTransfer)
        {
            var stored = patientRepository.Read(patientRecord.Id);
            patientRepository.Update(patientRecord);
            auditLogService.LogChanges(patientRecord.PatientId, null, stored, patientRecord, isTransfer ? TransferredLabel : UpdatedLabel);
            OnPatientUpdated(patientRecord);
        }

        public void Delete(int id)
        {
            var patientRecord = Read(id);
            if (patientRecord == null)
            {
                return;
            }

            patientRepository.Delete(id);
            auditLogService.LogChanges(patientRecord.PatientId, null, patientRecord, new PatientRecord(), DeletedLabel);
            foreach (var test in patientRecord.Tests)
            {
                auditLogService.LogChanges(patientRecord.PatientId, test.Id, test, new Test(), DeletedLabel);
            }
        }

        public int AppendTests(int id, IList<Test> tests, bool isTransfer, bool skipExistingTests)
        {
            var patientRecord = Read(id) ?? throw new KeyNotFoundException($"No patient with id {id}.");
            var added = tests.Where(test => !skipExistingTests || patientRecord.Tests.All(t => t.Guid != test.Guid)).ToList();
            foreach (var test in added)
            {
                AddTest(patientRecord, test, isTransfer ? TransferredLabel : CreatedLabel);
            }

            OnPatientUpdated(patientRecord);
            return added.Count;
        }

        public void UpdateTest(Test test)
        {
            var patientRecord = Read(test.PatientRecord.Id);
            sessionRepository.Update(patientRecord.Id, test);
            auditLogService.LogChanges(patientRecord.PatientId, test.Id, patientRecord.Tests.First(t => t.Id == test.Id), test, UpdatedLabel);
            OnPatientUpdated(patientRecord);
        }

        public void DeleteTest(Test test)
        {
            var patientRecord = Read(test.PatientRecord.Id);
            sessionRepository.Delete(test.Id);
            auditLogService.LogChanges(patientRecord.PatientId, test.Id, test, new Test(), DeletedLabel);
            OnPatientUpdated(patientRecord);
        }

        private void OnPatientUpdated(PatientRecord patientRecord)
        {
            var args = new PatientUpdatedEventArgs(patientRecord);
            patientUpdated.Raise(handler => handler(this, args));
        }

        public void SetPinnedPatient(int id)
        {
            var patientRecord = patientRepository.Read(id);
            if (patientRecord != null && !patientRecord.IsPinned)
            {
                patientRecord.IsPinned = true;
                Update(patientRecord, false);
            }
        }

        public PatientIdUpdateStatus ValidateNewPatientId(PatientRecord patientRecord, string patientId)
        {
            if (string.IsNullOrWhiteSpace(patientId))
            {
                return PatientIdUpdateStatus.Invalid;
            }

            if (patientId.Length > MaxPatientIdLength)
            {
                return PatientIdUpdateStatus.PatientIdTooLong;
            }

            var ownId = patientRecord?.Id ?? 0;
            return patientRepository.ReadAll().Any(p => p.PatientId == patientId && p.Id != ownId)
                ? PatientIdUpdateStatus.Duplicate
                : PatientIdUpdateStatus.Ok;
        }

        public IEnumerable<string> QueryPhysicians()
        {
            return patientRepository.ReadAll()
                .Select(p => p.AdditionalInformation?.PrimaryCareProvider)
                .Where(p => !string.IsNullOrWhiteSpace(p))
                .Distinct()
                .ToList();
        }

        private void AddTest(PatientRecord patientRecord, Test test, string label)
        {
            var testId = sessionRepository.Add(patientRecord.Id, test);
            auditLogService.LogChanges(patientRecord.PatientId, testId, new Test(), test, label);
        }
    }
}
