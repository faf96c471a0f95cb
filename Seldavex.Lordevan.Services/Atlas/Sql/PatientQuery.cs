/*
 * Returns one page of the patient list. Every patient is read and sorted in memory, and skip and
 * take apply only after the full sort. For update-date order, each patient's own update time is
 * merged with the update times of its sessions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IA.Atlas.Adapter;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;

namespace Seldavex.Lordevan.Atlas.Sql
{
    public interface IPatientQuery
    {
        /// <summary>
        /// One page of the patients: pinned ones first, then in the order of the sort property.
        /// </summary>
        List<IPatientOverview> Query(SortProperty sortProperty, int skip, int take);
    }

    /// <summary>
    /// Names sort ascending, birth and update dates newest first. A patient counts as updated
    /// when its record or one of its tests changed.
    /// </summary>
    public class PatientQuery : IPatientQuery
    {
        private readonly IPatientRepository patientRepository;
        private readonly IAtlasAdapter adapter;

        public PatientQuery(IPatientRepository patientRepository, IAtlasAdapter adapter)
        {
            this.patientRepository = patientRepository;
            this.adapter = adapter;
        }

        public List<IPatientOverview> Query(SortProperty sortProperty, int skip, int take)
        {
            // OrderByDescending on a bool puts true first, so pinned patients lead, and each
            // ThenBy below sorts within the pinned and unpinned groups separately.
            var pinnedFirst = patientRepository.ReadAll().OrderByDescending(p => p.IsPinned);
            IEnumerable<PatientRecord> sorted;
            switch (sortProperty)
            {
                case SortProperty.FirstName:
                    sorted = pinnedFirst.ThenBy(p => p.FirstName).ThenBy(p => p.LastName);
                    break;
                case SortProperty.PatientId:
                    sorted = pinnedFirst.ThenBy(p => p.PatientId);
                    break;
                case SortProperty.BirthDate:
                    sorted = pinnedFirst.ThenByDescending(p => p.BirthDate);
                    break;
                default:
                    // Any other sort property also lands here. The dictionary starts with each
                    // patient's own update time, keyed by Id.
                    var updated = adapter.GetPatients().ToDictionary(p => p.Id, p => p.Updated);
                    // Sessions of patients not in the dictionary are ignored, and a later session
                    // time replaces the stored one. For example, a record updated at 09:00 with a
                    // test changed at 10:30 sorts by 10:30.
                    foreach (var session in adapter.GetSessions().Where(s => updated.ContainsKey(s.PatientKey) && s.Updated > updated[s.PatientKey]))
                    {
                        updated[session.PatientKey] = session.Updated;
                    }

                    // A patient without an entry gets DateTime.MinValue and so sorts last within
                    // its group.
                    sorted = pinnedFirst.ThenByDescending(p => updated.TryGetValue(p.Id, out var date) ? date : DateTime.MinValue);
                    break;
            }

            return sorted.Skip(skip).Take(take).ToList<IPatientOverview>();
        }
    }
}
