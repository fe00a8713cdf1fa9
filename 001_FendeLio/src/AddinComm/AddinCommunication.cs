using FendeLio.Settings;

namespace FendeLio.AddinComm
{
    /// <summary>
    /// Role of this process in add-in communication; the WAITER modes sit beside the plain client
    /// and server roles.
    /// </summary>
    public enum AddinCommMode { NONE, CLIENT, WAITER_CLIENT, SERVER, WAITER_SERVER }
    /// <summary>
    /// Outcome of the connection attempt; OK only after a working link, INITIAL before any attempt.
    /// </summary>
    public enum AddinCommStatus { INITIAL, OK, WAITER_CLIENT, WAITER_SERVER, SERVICE_UNAVAILABLE, ABNORMAL_DISCONNECT, DISCONNECT, PORT_IS_BUSY, SECURITY, OTHER,
        // The tray program's spellings.
        WaitingforClient = WAITER_CLIENT, Terminal_TmpFileMissing = PORT_IS_BUSY, SuccessSis = OK, SecondInstanceOfERService = PORT_IS_BUSY }
}
