/*
 * Turns Trace output into LogEntry objects and passes each one to Global.AddLogEntry. That method
 * stores the entry and raises WriteToLog with a WriteToLogEventArgs wrapper. App registers a
 * LogListener at startup, so Trace calls anywhere in the program reach the log.
 */
using System;
using System.Diagnostics;

namespace DS4Control
{
    /// <summary>
    /// A line of the log. Levels: 0 debug, 1 info, 2 warning, 3 error.
    /// </summary>
    public class LogEntry
    {
        private static readonly string[] levelNames = { "Debug", "Info", "Warning", "Error" };

        public int Level { get; }
        public string Message { get; }
        public DateTime Time { get; }

        public LogEntry(int level, string message)
        {
            Level = level;
            Message = message;
            // The entry is stamped in local time when it is created.
            Time = DateTime.Now;
        }

        public override string ToString()
        {
            // Level indexes levelNames, so any level outside 0–3 throws IndexOutOfRangeException.
            return Time.ToString("yyyy-MM-dd HH:mm:ss") + " [" + levelNames[Level] + "] " + Message;
        }
    }

    public class WriteToLogEventArgs : EventArgs
    {
        public LogEntry LogData { get; }

        public WriteToLogEventArgs(LogEntry logData)
        {
            LogData = logData;
        }
    }

    /// <summary>
    /// Turns Trace output into log entries: Trace.WriteLine at level 0, TraceInformation at 1,
    /// TraceWarning at 2, TraceError at 3.
    /// </summary>
    public class LogListener : TraceListener
    {
        public override void Write(string message)
        {
            // Write keeps no buffer, so each fragment becomes its own debug entry.
            WriteLine(message);
        }

        public override void WriteLine(string message)
        {
            Global.AddLogEntry(new LogEntry(0, message));
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            // Critical and Error (values 1 and 2) give level 3, and Warning gives 2. Information,
            // Verbose and every other type give 1.
            int level = eventType <= TraceEventType.Error ? 3 : eventType == TraceEventType.Warning ? 2 : 1;
            Global.AddLogEntry(new LogEntry(level, message));
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            // When args is null the format text is logged as it is, without going through
            // String.Format.
            TraceEvent(eventCache, source, eventType, id, args == null ? format : string.Format(format, args));
        }
    }
}
