using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using IA.Atlas.Adapter;
using IA.Atlas.Interface;
using Seldavex.Lordevan.DataModel;

namespace Seldavex.Lordevan.Atlas
{
    public interface ISessionRepository
    {
        /// <summary>
        /// The patient's tests, oldest first.
        /// </summary>
        List<Test> Read(int patientId);

        /// <summary>
        /// Stores a copy of the test for the patient and returns the new test's Id.
        /// </summary>
        int Add(int patientId, Test test);

        /// <summary>
        /// Stores the test in place of the stored test with its Id.
        /// </summary>
        void Update(int patientId, Test test);

        void Delete(int testId);
    }

    /// <summary>
    /// Tests as sessions of the host database platform, each test kept as XML.
    /// </summary>
    public class SessionRepository : ISessionRepository
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Test));

        private readonly IAtlasAdapter adapter;

        public SessionRepository(IAtlasAdapter adapter)
        {
            this.adapter = adapter;
        }

        public List<Test> Read(int patientId)
        {
            return adapter.GetSessions(patientId).Select(session =>
            {
                var test = XmlText.Deserialize<Test>(Serializer, session.Data);
                test.Id = session.Id;
                return test;
            }).OrderBy(t => t.Date).ToList();
        }

        public int Add(int patientId, Test test)
        {
            return adapter.AddSession(ToSession(patientId, test));
        }

        public void Update(int patientId, Test test)
        {
            var session = ToSession(patientId, test);
            session.Id = test.Id;
            adapter.UpdateSession(session);
        }

        public void Delete(int testId)
        {
            adapter.DeleteSession(testId);
        }

        private static AtlasSession ToSession(int patientId, Test test)
        {
            return new AtlasSession
            {
                PatientKey = patientId,
                Data = XmlText.Serialize(Serializer, test)
            };
        }
    }
}
