/*
 * The log levels that the project's classes pass, cast to int, as the priority argument of
 * Logger.Write. The classes grew their own names for them, so there are several enums; all are
 * numbered on the same scale, running from 1 for errors to 4 for trace detail:
 * 1 error/critical, 2 warning, 3 information, 4 debug/trace/verbose.
 * Each type sits in a namespace that every file using it sees: Intel.PVT.Common where all of its
 * users import that namespace, otherwise the innermost namespace that encloses all of its users.
 */
namespace Intel.PVT.Common
{
    /// <summary>
    /// Log priority used by the detection, wireless and conformance classes. The callers spell
    /// the levels two ways; the spellings are aliases.
    /// </summary>
    public enum LogLevel
    {
        ERROR = 1,
        Info = 3,
        Debug = 4,
        DBG = Debug,
        Trace = 4
    }

    /// <summary>
    /// Log priority used by the conformance engine.
    /// </summary>
    public enum Loglevel
    {
        ERR = 1,
        WRN = 2,
        VERBOSE = 4
    }

    /// <summary>
    /// Log priority used by the memory region classes.
    /// </summary>
    public enum LogLevels
    {
        loglevelError = 1
    }

    /// <summary>
    /// Log priority used by the memory region validator and the platform checkers. None marks
    /// entries that carry no level of their own.
    /// </summary>
    public enum Categories
    {
        None = 0,
        Error = 1
    }

    /// <summary>
    /// Log priority used by the simulated PCI Express classes.
    /// </summary>
    public enum PvtLogLevel
    {
        BasicLevelWarning = 2,
        Info = 3
    }

    /// <summary>
    /// Log priority used by the chipset classes: L1 for errors down to L3 for information.
    /// </summary>
    public enum LogType
    {
        L1 = 1,
        L3 = 3
    }

    /// <summary>
    /// Log priority used by the VT-d classes.
    /// </summary>
    public enum TraceLevels
    {
        error = 1,
        trace = 4
    }

    /// <summary>
    /// Log priority used by the ME and PCH classes.
    /// </summary>
    public enum SeverityType
    {
        Critical = 1,
        Debug = 4
    }

    /// <summary>
    /// Log priority used by the SPI validator.
    /// </summary>
    public enum EventLogSeverity
    {
        Error = 1
    }
}

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Log priority used by the device containers and API factories.
    /// </summary>
    public enum Priority
    {
        High = 1,
        Information = 3,
        Low = 4
    }

    /// <summary>
    /// Log priority used by the factories and simulated devices.
    /// </summary>
    public enum EventId
    {
        Critical = 1,
        Info = 3
    }
}

namespace Intel.PVT.Detection.Platform.PlatformLib
{
    /// <summary>
    /// Log priority used by the platform service and BIOS table classes.
    /// </summary>
    public enum Severity
    {
        Error = 1,
        Warning = 2,
        Debug = 4
    }

    /// <summary>
    /// Holds the logging category of the battery information classes.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Log priority used by the battery information classes.
        /// </summary>
        public enum LoggingCategory
        {
            Error = 1
        }
    }
}

namespace Intel.PVT.Detection.Platform.PlatformLib.Authenticate
{
    /// <summary>
    /// Log priority used by the ME authentication classes.
    /// </summary>
    public enum LogSeverity
    {
        Error = 1,
        VerboseDebug = 4
    }
}

namespace Intel.PVT.Conformance
{
    /// <summary>
    /// Log priorities of the conformance tests, passed to Logger.Write without a cast, so they are
    /// int constants rather than enum members.
    /// </summary>
    public static class GeneralLogEventIDS
    {
        public const int TRACING_INFO = 4;
    }
}
