/*
 * Declares the client/server operating mode, a callback for application state transitions, and the
 * core application's notification interface, which extends the server notifications.
 */
namespace FendeLio.Application
{
    public enum OperatingMode {Client, Server};

    public delegate void FendeLioAppStateChanged(FendeLioAppState prevSt, FendeLioAppState st);

    public interface IERCoreAppNotifications : AddinComm.IServerNotifications
    {
		void OnAppStateChanged(FendeLioAppState prevState, FendeLioAppState newState);
		void OnAddinCommStateChanged(AddinComm.AddinCommStatus oldState, AddinComm.AddinCommStatus newState);
		void OnReloadSettings(Settings.SettingStore settings);
		void OnSettingsCommited();
		void Terminate();
    }
}
