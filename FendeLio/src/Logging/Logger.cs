/*
 * Log severity levels, where Critical and Stop equal FATAL, plus user-notification choices.
 */
namespace FendeLio.Logging
{
    public enum LogLevel { DEBUG, INFO, WARN, ERROR, FATAL, Critical = FATAL, Stop = FATAL }

    public enum LogInformUser { No, Yes, Auto }
}
