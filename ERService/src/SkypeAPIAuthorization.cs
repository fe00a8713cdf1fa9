namespace ERService {
    /// <summary>
    /// Values start at Unknown = 0, the default.
    /// </summary>
    internal enum SkypeAPIAuthorization {
        Unknown = 0,
        Pending = 1,
        Refused = 2,
        Granted = 3,
        Denied = Refused,
        PendingAuthorization = Pending
    }
}
