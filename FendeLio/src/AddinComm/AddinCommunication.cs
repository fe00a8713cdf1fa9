using FendeLio.Settings;

namespace FendeLio.AddinComm
{
    /// <summary>
    /// Role of this process in add-in communication; the WAITER modes sit beside the plain client
    /// and server roles.
    /// </summary>
    public enum AddinCommMode { NONE, CLIENT, WAITER_CLIENT, SERVER, WAITER_SERVER, Disconnected_DisabledAddin }
    /// <summary>
    /// Outcome of the connection attempt; OK only after a working link, INITIAL before any attempt.
    /// </summary>
    public enum AddinCommStatus
    {
        INITIAL, OK, WAITER_CLIENT, WAITER_SERVER, SERVICE_UNAVAILABLE, ABNORMAL_DISCONNECT, DISCONNECT, PORT_IS_BUSY, SECURITY, OTHER,

        // The add-in's spellings (OLCommManager, AddinApp, ribbon, command bar): connected to the tray program,
        // holding the port as the waiter (the add-in then starts the tray program), waiting for the tray program
        // after giving the port up, the tray program lost, and the three failures of TestOrInitClientConnection.
        Connected = OK, Running = OK, Centralized = OK, WaiterServerConnected = OK,
        WaiterListening = WAITER_SERVER, Waiting = WAITER_SERVER, Starting = WAITER_SERVER,
        WaiterClient = WAITER_CLIENT, Disconnected = ABNORMAL_DISCONNECT,
        WaiterClientPortBusy = PORT_IS_BUSY, WaiterClientSecurityException = SECURITY, NotYetInitialized = OTHER, Failed = OTHER,

        // The tray program's spellings: a live instance answered, another instance holds the port, the tray
        // program waits for the add-in's waiter to give the port up.
        SuccessSis = OK, SecondInstanceOfERService = PORT_IS_BUSY, Terminal_TmpFileMissing = PORT_IS_BUSY,
        WaitingforClient = WAITER_CLIENT,
    }
}
