using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Seldavex.Lordevan.Atlas
{
    /// <summary>
    /// The handlers of a store's event. Each is called through the synchronization context it
    /// subscribed on (the UI thread's, in the program), so a change stored from a worker thread
    /// reaches it there, after the UI thread's work queued before.
    /// </summary>
    internal class SubscriberContextEvent<THandler> where THandler : Delegate
    {
        private readonly List<(THandler Handler, SynchronizationContext Context)> handlers = new List<(THandler, SynchronizationContext)>();

        public void Add(THandler handler)
        {
            lock (handlers) handlers.Add((handler, SynchronizationContext.Current));
        }

        public void Remove(THandler handler)
        {
            lock (handlers) handlers.Remove(handlers.FirstOrDefault(h => h.Handler.Equals(handler)));
        }

        public void Raise(Action<THandler> call)
        {
            List<(THandler Handler, SynchronizationContext Context)> subscribed;
            lock (handlers) subscribed = handlers.ToList();
            foreach (var (handler, context) in subscribed)
            {
                if (context == null || context == SynchronizationContext.Current)
                {
                    call(handler);
                }
                else
                {
                    context.Post(_ => call(handler), null);
                }
            }
        }
    }
}
