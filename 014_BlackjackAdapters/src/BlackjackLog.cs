using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Blackjack.Adapters
{
    // Lightweight in-app logger for Blackjack: keeps the latest lines in a ring
    // buffer, writes them to the Unity console under the [BJ] tag, and raises
    // OnLog for any listener.
    public static class BlackjackLog
    {
        private const int Capacity = 256;
        /// <summary>
        /// Acts as a ring buffer: once 256 lines are held, the oldest is dropped before each new
        /// one is added.
        /// </summary>
        private static readonly Queue<string> ring = new Queue<string>(Capacity);
        private static readonly object gate = new object();

        public static Action<string> OnLog;

        public static void Log(string message)
        {
            string stamped;
            // If formatting the time throws, the line is still kept, marked "[?]", so a log call
            // never fails the caller.
            try { stamped = string.Format("[{0:F2}] {1}", Time.realtimeSinceStartup, message); }
            catch { stamped = "[?] " + message; }
            lock (gate)
            {
                // Checked and changed under the lock so concurrent callers cannot push the queue
                // past capacity.
                if (ring.Count >= Capacity) ring.Dequeue();
                ring.Enqueue(stamped);
            }
            // Listeners get the raw message without the time stamp, and an exception thrown by a
            // listener is swallowed so it cannot break logging.
            try { OnLog?.Invoke(message); } catch { /* hook owned by caller */ }
            Debug.Log("[BJ] " + stamped);
        }

        public static string Dump()
        {
            lock (gate)
            {
                var sb = new StringBuilder(ring.Count * 80);
                foreach (var l in ring) sb.AppendLine(l);
                return sb.ToString();
            }
        }

        public static void Clear()
        {
            lock (gate) { ring.Clear(); }
        }
    }
}
