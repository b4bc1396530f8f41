/*
 * Sends trace messages to a shared list of listeners. Add and Remove change the list under a lock
 * on it; Write and WriteLine pass each message to every listener in a copy made by Snapshot, in
 * the order the listeners were added.
 */
namespace Jalrovel.Reegenerator
{
    using System.Collections.Generic;
    using System.Diagnostics;

    /// <summary>
    /// Reegenerator's own trace: what renderers and the runtime report while they run goes to the listeners added here
    /// (the output pane, a dialog's log).
    /// </summary>
    public static class Trace
    {
        private static readonly List<TraceListener> listeners = new List<TraceListener>();

        public static IList<TraceListener> Listeners
        {
            get { return listeners; }
        }

        public static void Add(TraceListener listener)
        {
            lock (listeners)
            {
                listeners.Add(listener);
            }
        }

        public static void Remove(TraceListener listener)
        {
            lock (listeners)
            {
                listeners.Remove(listener);
            }
        }

        public static void Write(string message)
        {
            foreach (TraceListener listener in Snapshot())
            {
                listener.Write(message);
            }
        }

        public static void WriteLine(string message)
        {
            foreach (TraceListener listener in Snapshot())
            {
                listener.WriteLine(message);
            }
        }

        /// <summary>
        /// The copy is taken under the lock, so listeners are called outside it. A listener added
        /// or removed during a write takes effect from the next write.
        /// </summary>
        private static TraceListener[] Snapshot()
        {
            lock (listeners)
            {
                return listeners.ToArray();
            }
        }
    }
}
