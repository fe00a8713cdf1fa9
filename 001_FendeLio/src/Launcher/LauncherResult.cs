namespace FendeLio.Launcher
{
    /// <summary>
    /// Result of starting the server process; only OK means it is up.
    /// </summary>
    public enum LauncherResult 
    {
        UNKNOWN,
        USER_DECLINED,
        IS_ALREADY_RUNNING,
        INVALID_PATH,
        PROCESS_DIED,
        TIMEOUT,
        OK,

        TIMEOUT_EXPIRED = TIMEOUT,
        TimedOut = TIMEOUT,
        Successful = OK,
    }
}
