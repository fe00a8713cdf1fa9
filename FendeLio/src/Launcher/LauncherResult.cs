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

        // The add-in's spellings. It launches asynchronously: a process that started returns
        // UNKNOWN (the outcome comes later), which the add-in calls Launched and Success.
        Launched = UNKNOWN, Success = UNKNOWN,
        SuccessNoStart = IS_ALREADY_RUNNING,
        PathError = INVALID_PATH,
        TimeoutError = TIMEOUT,
        Exception = PROCESS_DIED,
    }
}
