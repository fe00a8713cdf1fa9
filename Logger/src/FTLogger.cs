/*
 * Writes log messages either to a dated text file through the Trace listeners or, when the log
 * file argument is null, to the Windows Application event log under the application name. The
 * constructor picks the target once, and every Log call checks that choice. Exception logging
 * first flattens the inner-exception chain into one text block with a single stack trace. The
 * LogEvent methods only write when no file is in use.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using MainData.Enums;

namespace Logger
{
    public class FTLogger
    {
        private const string DateTimeFormatMonthDayPattern = "MM/dd/yyyy H:mm:ss";

        private readonly bool useLogFile;
        private readonly DateTimeFormatInfo dateTimeFormat;

        public FTLogger(string applicationName, string logFile)
        {
            ApplicationName = applicationName;
            // Only null selects the event log; an empty string still means a file, and
            // GetLogFilePathWithDate replaces it with a default path.
            useLogFile = logFile != null;
            try
            {
                if (useLogFile)
                {
                    // The date is stamped once at construction, so a long-running process keeps
                    // writing to the same day's file.
                    logFile = GetLogFilePathWithDate(logFile);
                    string dirPath = Path.GetDirectoryName(logFile);
                    if (string.IsNullOrEmpty(dirPath) == false && Directory.Exists(dirPath) == false)
                    {
                        Directory.CreateDirectory(dirPath);
                    }

                    TextWriterTraceListener listener = new TextWriterTraceListener(logFile);
                    if (Trace.Listeners.Contains(listener) == false) Trace.Listeners.Add(listener);
                    // Flushing after every write puts each line on disk right away rather than
                    // holding it in a buffer.
                    Trace.AutoFlush = true;
                }
                // A new DateTimeFormatInfo is culture-independent, so the timestamps written by
                // the Log methods do not vary with the machine's culture.
                var dateTimeFormat = new DateTimeFormatInfo {MonthDayPattern = DateTimeFormatMonthDayPattern};
                this.dateTimeFormat = dateTimeFormat;
            }
            catch (Exception ex) {LogEvent(ex, LogErrorTypes.Error);}                        
        }

        public string ApplicationName { get; private set; }

        public void Log(Exception exception, LogErrorTypes type)
        {
            if (useLogFile == false)
            {
                LogEvent(exception, type);
                return;
            }

            string errorText = string.Empty;
            string stackTrace = string.Empty;
            GetExceptionBody(exception, ref errorText, ref stackTrace);
            // The stack trace always follows all of the type and description lines.
            errorText += Environment.NewLine + "Stack trace: " + Environment.NewLine + stackTrace;

            try
            {
                // The line reads "[timestamp] Log type "Error": text".
                Trace.WriteLine(string.Format("[{0}] Log type \"{1}\": {2}", 
                    DateTime.Now.ToString(dateTimeFormat), 
                    type.ToString(), 
                    errorText));

                LogEvent(exception, LogErrorTypes.Error);
            }
            catch (Exception) { }
        }

        public void Log(string message, LogErrorTypes type)
        {
            if (useLogFile == false)
            {
                LogEvent(message, type);
                return;
            }

            try
            {
                Trace.WriteLine(string.Format("[{0}] Log type \"{1}\": {2}", 
                    DateTime.Now.ToString(dateTimeFormat), 
                    type.ToString(), 
                    message));

                LogEvent(message, LogErrorTypes.Error);
            }
            catch (Exception) { }
        }
        
        public void LogEvent(Exception excepton, LogErrorTypes type)
        {
            if (useLogFile == false) LogEvent(excepton.ToString(), type);
        }

        public void LogEvent(string message, LogErrorTypes type)
        {
            if (useLogFile) return;
            // The application name is registered as an event source in the Application log the
            // first time it is needed.
            if (EventLog.SourceExists(ApplicationName) == false)
            {
                EventLog.CreateEventSource(ApplicationName, "Application");
            }
            EventLog eventLog = new EventLog {Source = ApplicationName};
            // Error maps to Error, Warning maps to Warning, and any other type is written as
            // Information.
            eventLog.WriteEntry(message, type == LogErrorTypes.Error ? EventLogEntryType.Error : (type == LogErrorTypes.Warning ? EventLogEntryType.Warning : EventLogEntryType.Information));
        }

        private void GetExceptionBody(Exception err, ref string errorText, ref string stackTrace)
        {
            try
            {
                if (err != null)
                {
                    // Because this check runs before the recursion, the stack trace comes from the
                    // outermost exception that has one.
                    if (string.IsNullOrEmpty(stackTrace) && err.StackTrace != null)
                    {
                        stackTrace = err.StackTrace;
                    }

                    GetExceptionBody(err.InnerException, ref errorText, ref stackTrace);

                    // The accumulated inner text is placed after this exception's lines. For an
                    // outer A wrapping an inner B, the result lists A's type and description, then
                    // B's.
                    errorText = string.Format("{1}{2}{3}{4}{5}{6}{0}", errorText, Environment.NewLine, "Err Type: ", err.GetType(), Environment.NewLine, "Description: ", err.Message);
                }
            }
            catch {;}
        }

        private string GetLogFilePathWithDate(string initialLogPath)
        {
            // An empty path falls back to a fixed relative path under Logs.
            if(string.IsNullOrEmpty(initialLogPath)) initialLogPath = "Logs\\braveBex-Updater.log";
            string logFileExtension = Path.GetExtension(initialLogPath);
            if(string.IsNullOrEmpty(logFileExtension)) return initialLogPath;
            // For example, "Logs\app.log" on March 5 becomes "Logs\app_03_05.log". A path with no
            // extension is returned unchanged by the check above.
            return initialLogPath.Replace(logFileExtension, string.Format("_{0}_{1}{2}", DateTime.Now.Month.ToString("00"), DateTime.Now.Day.ToString("00"), logFileExtension));
        }
    }
}
