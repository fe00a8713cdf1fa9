/*
 * Carries a log level inside the exception's Data dictionary under the key "Level", and reads it
 * back through Level; constructors that take no level chain to the levelled ones with FATAL.
 */
namespace FendeLio
{
    using System;
    using FendeLio.Logging;

    public class UnrecoverableFailureException : ERException
    {
        public UnrecoverableFailureException(LogLevel level, string message) : base(message) { Data.Add("Level", level); }
        public UnrecoverableFailureException(LogLevel level, string message, Exception innerException) : base(message, innerException) { Data.Add("Level", level); }

        public UnrecoverableFailureException(string message) : this(LogLevel.FATAL, message) { }
        public UnrecoverableFailureException(string message, Exception innerException) : this(LogLevel.FATAL, message, innerException) { }

        public UnrecoverableFailureException() : this(LogLevel.FATAL, "Unrecoverable failure in Email Responder") { }

        /// <summary>
        /// The cast throws if the "Level" entry has been removed or replaced with a value that is
        /// not a LogLevel.
        /// </summary>
        public LogLevel Level { get { return (LogLevel)Data["Level"]; } }
    }
}
