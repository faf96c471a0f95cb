/*
 * Changes the unassigned tests by restoring the whole list from the file, changing it and storing
 * it back. This is done under one lock, so concurrent adds and removes on this instance don't
 * overwrite each other, and DataChanged is raised after each change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Services.Unassigned
{
    /// <summary>
    /// Keeps the unassigned tests as an XML list in one file.
    /// </summary>
    public class UnassignedTestsDataStore : IUnassignedTestsDataStore
    {
        private readonly object sync = new object();
        private readonly IPersistent<List<Test>> persistent;

        public UnassignedTestsDataStore(string file)
        {
            persistent = new XmlSerializer<List<Test>>(new File(file, new FileAccess()));
        }

        private readonly SubscriberContextEvent<EventHandler> dataChanged = new SubscriberContextEvent<EventHandler>();

        /// <summary>
        /// Raised to each handler through the synchronization context it subscribed on.
        /// </summary>
        public event EventHandler DataChanged
        {
            add => dataChanged.Add(value);
            remove => dataChanged.Remove(value);
        }

        /// <summary>
        /// No file yet means no tests.
        /// </summary>
        public IEnumerable<Test> RestoreAll()
        {
            lock (sync)
            {
                try
                {
                    return persistent.Restore();
                }
                catch (PersistentFailedException)
                {
                    return new List<Test>();
                }
            }
        }

        public void Add(IEnumerable<Test> tests)
        {
            lock (sync)
            {
                // RestoreAll takes the same lock again, which a C# lock allows on the thread that
                // holds it. The same test added twice is stored twice.
                persistent.Store(RestoreAll().Concat(tests).ToList());
            }

            // Raised after the lock is left, so no handler runs while it is held.
            dataChanged.Raise(handler => handler(this, EventArgs.Empty));
        }

        public void Remove(List<Test> tests)
        {
            lock (sync)
            {
                // Matched by Guid only: given tests that are not stored are ignored, and every
                // stored test sharing a Guid with one of them is removed.
                persistent.Store(RestoreAll().Where(stored => tests.All(test => test.Guid != stored.Guid)).ToList());
            }

            dataChanged.Raise(handler => handler(this, EventArgs.Empty));
        }
    }
}
