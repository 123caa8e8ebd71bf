// Stand-in for Microsoft Enterprise Library's Logging application block
// (Microsoft.Practices.EnterpriseLibrary.Logging), which no package registry reachable here serves.
// It holds only the members the project calls: Logger.Write and Tracer. Entries go to
// System.Diagnostics.Trace, one timestamped line each, with their category and priority; no
// configuration file is read.
using System;
using System.Diagnostics;
using System.Globalization;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    /// <summary>
    /// Writes log entries. The priority runs from 1 for errors to 4 for trace detail.
    /// </summary>
    public static class Logger
    {
        /// <summary>The category of entries written without one.</summary>
        public const string DefaultCategory = "General";

        /// <summary>The priority of entries written without one.</summary>
        public const int DefaultPriority = -1;

        /// <summary>Writes a message in the default category.</summary>
        public static void Write(object message)
        {
            Write(message, DefaultCategory, DefaultPriority);
        }

        /// <summary>Writes a message in the given category.</summary>
        public static void Write(object message, string category)
        {
            Write(message, category, DefaultPriority);
        }

        /// <summary>Writes a message in the given category with the given priority.</summary>
        public static void Write(object message, string category, int priority)
        {
            Trace.WriteLine(Format(message, category, priority));
        }

        /// <summary>Formats one entry: timestamp, category, priority and message.</summary>
        public static string Format(object message, string category, int priority)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] ({2}) {3}",
                DateTime.Now, category ?? DefaultCategory, priority, message);
        }
    }

    /// <summary>
    /// Brackets an operation in trace entries: one when it is created, one when it is disposed.
    /// </summary>
    public class Tracer : IDisposable
    {
        private readonly string operation;
        private readonly Stopwatch watch;
        private bool disposed;

        /// <summary>Starts tracing the named operation (its category).</summary>
        public Tracer(string operation)
        {
            this.operation = operation;
            watch = Stopwatch.StartNew();
            Logger.Write("Start Trace: " + operation, operation, 4);
        }

        /// <summary>Ends the trace.</summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            watch.Stop();
            Logger.Write(string.Format(CultureInfo.InvariantCulture, "End Trace: {0} ({1} ms)", operation,
                watch.ElapsedMilliseconds), operation, 4);
        }
    }
}
