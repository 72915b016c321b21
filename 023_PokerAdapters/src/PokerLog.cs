using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace Poker.Adapters
{
    /// <summary>
    /// [PK] game-flow log. Every entry lands in an in-process ring buffer
    /// (see <see cref="Dump"/>) and in the Unity log.
    /// </summary>
    public static class PokerLog
    {
        /// <summary>
        /// Once 256 entries are stored, each new entry pushes out the oldest.
        /// </summary>
        private const int Capacity = 256;
        private static readonly Queue<string> ring = new Queue<string>(Capacity);
        /// <summary>
        /// Push, Dump and Clear all lock on this object, so logging from several threads cannot
        /// corrupt the queue.
        /// </summary>
        private static readonly object gate = new object();

        /// <summary>
        /// Optional outer-layer sink. When set, messages passed to <see cref="Log"/>
        /// are mirrored to this callback in addition to UnityEngine.Debug.Log
        /// and the in-process ring buffer.
        /// </summary>
        public static Action<string> OnLog;

        /// <summary>
        /// Mirrors a [PK] message to the outer log sink and Debug. Callers
        /// should use <see cref="Info"/> / <see cref="Warn"/> / <see cref="Error"/>
        /// instead except when the [PK] (non-severity) tag is required.
        /// </summary>
        [Obsolete("Use PokerLog.Info / Warn / Error instead. Log() does not benefit from [Conditional] stripping.")]
        public static void Log(string message)
        {
            var entry = FormatEntry(message);
            Push(entry);
            // Errors thrown by the sink are swallowed so one bad subscriber cannot break logging.
            // The sink gets the raw message without the timestamp prefix.
            try { OnLog?.Invoke(message); } catch { }
            UnityEngine.Debug.Log("[PK] " + entry);
        }

        /// <summary>
        /// Verbose-only log. Stripped from release builds via ConditionalAttribute.
        /// </summary>
        [Conditional("UNITY_EDITOR"), Conditional("DEVELOPMENT_BUILD")]
        public static void Verbose(string message)
        {
            var entry = FormatEntry(message);
            Push(entry);
            UnityEngine.Debug.Log("[PK-V] " + entry);
        }

        /// <summary>
        /// Info log, tagged [PK-I]. Stripped from release builds via ConditionalAttribute.
        /// </summary>
        [Conditional("UNITY_EDITOR"), Conditional("DEVELOPMENT_BUILD")]
        public static void Info(string message)
        {
            var entry = FormatEntry(message);
            Push(entry);
            UnityEngine.Debug.Log("[PK-I] " + entry);
        }

        /// <summary>
        /// Warn and Error have no Conditional attribute, so they remain in release builds.
        /// </summary>
        public static void Warn(string message)
        {
            var entry = FormatEntry(message);
            Push(entry);
            UnityEngine.Debug.LogWarning("[PK-W] " + entry);
        }

        public static void Error(string message)
        {
            var entry = FormatEntry(message);
            Push(entry);
            UnityEngine.Debug.LogError("[PK-E] " + entry);
        }

        private static string FormatEntry(string message)
        {
            // Prefixes seconds since startup with two decimals, e.g. "[12.34] msg". If the clock
            // read throws, "[?]" is used instead.
            try { return string.Format("[{0:F2}] {1}", Time.realtimeSinceStartup, message); }
            catch { return "[?] " + message; }
        }

        private static void Push(string entry)
        {
            lock (gate)
            {
                // Drops the oldest entry before adding a new one, so the count never goes past
                // Capacity.
                if (ring.Count >= Capacity) ring.Dequeue();
                ring.Enqueue(entry);
            }
        }

        public static string Dump()
        {
            lock (gate)
            {
                // Reserves about 80 characters per entry as a rough estimate for the builder.
                var sb = new System.Text.StringBuilder(ring.Count * 80);
                foreach (var line in ring) sb.AppendLine(line);
                return sb.ToString();
            }
        }

        /// <summary>
        /// Empties only the in-memory buffer; entries already sent to the Unity log stay there.
        /// </summary>
        public static void Clear()
        {
            lock (gate) { ring.Clear(); }
        }
    }
}
