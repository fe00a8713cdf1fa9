namespace MainData.Enums
{
    /// <summary>
    /// Kind of a log entry; FTLogger writes its name.
    /// </summary>
    public enum LogErrorTypes
    {
        Blank,
        Info,
        Warning,
        Error,
        Fail,
        Crash
    }

    /// <summary>
    /// The command-line argument that enables or disables the updater, matched by name.
    /// </summary>
    public enum TaskEnablerValues
    {
        True,
        False
    }

    /// <summary>
    /// Registry value names under HKCU\SOFTWARE\braveBex\braveBex-Updater (AutoUpdateCheck under a product's key).
    /// </summary>
    public enum RegistryKeys
    {
        IsEnabled,
        StartDelay,
        CheckInterval,
        ReminderInterval,
        CheckDate,
        UpdaterLanguage,
        AutoUpdateCheck
    }

    public enum NotificationType
    {
        Upgrade,
        Update,
        Reminder
    }

    /// <summary>
    /// The languages of the tray menu; each matches an OtherTexts "Lang" key.
    /// </summary>
    public enum Languages
    {
        bg,
        en,
        es,
        fr
    }
}
