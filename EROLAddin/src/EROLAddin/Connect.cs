using System;
using System.Runtime.InteropServices;

using Extensibility;
using FendeLio;
using FendeLio.Logging;
using Outlook = Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Core;
using EROLAddin.Gui;
using stdole;
using Office2007;
using FendeLio.AddinComm;

namespace EROLAddin
{
	/// <summary>
	///   The object for implementing an Add-in.
	/// </summary>
	[ProgId("EmailResponder2.Connect")]
    [Guid("DDBEA1E7-61D5-4502-A704-FDEF022B81AC")]
	public class Connect : Extensibility.IDTExtensibility2, Office2007.IRibbonExtensibility
	{
        private static Connect m_oInstance = null;
        enum EConnectStatus
        {
            None,
            Connected,
            Disconnected
        }

        private static ERLogger log = null;


        private static Microsoft.Office.Interop.Outlook.Application oApp;

        public static Connect Instance
        {
            get 
            {
                return m_oInstance;
            }
        }

        ERExplorerRibbon m_ribbon;
        EConnectStatus m_nConnectStatus;

        public Connect()
        {
        }

        /// <summary>
		///   Implements the OnConnection method of the IDTExtensibility2 interface.
		///   Receives notification that the Add-in is being loaded.
		/// </summary>
		/// <param term='application'>
		///   Root object of the host application.
		/// </param>
		/// <param term='connectMode'>
		///   Describes how the Add-in is being loaded.
		/// </param>
		/// <param term='addInInst'>
		///   Object representing this Add-in.
		/// </param>
		/// <param term='custom'>
		///   Array of parameters that are host application specific.
		/// </param>
		/// <seealso class='IDTExtensibility2' />
		public void OnConnection(object application, Extensibility.ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
		{
            m_nConnectStatus = EConnectStatus.None;
            // The instance is published before logging starts so Instance is set even if
            // initialization returns early.
            m_oInstance = this;
            try
            {
                ERLogger.InitializeLoggingSubsystem(typeof(Connect).Assembly);
            }
            catch (LoggingInitException exc)
            {
                ERLogger.InformUser(LogLevel.Stop, exc.Message);
                // Without logging the add-in stays in status None and does no further setup.
                return;
            }

			log = new ERLogger(typeof(Connect));
            log.DebugFormat("{0} for Outlook {1} on {2} is starting...",
                ERUtils.AppNameAndVersion(), ERUtils.OutlookVersion, Environment.OSVersion.ToString());

            oApp = (Outlook.Application)application;
            // From Outlook 15 on, setup is deferred to GetCustomUI or OnStartupComplete, whichever
            // runs first, since both check for status None.
            if (ERUtils.OutlookVersion < 15)
            {
                OnConnection_(connectMode); 
            }
        }

        private void OnConnection_(ext_ConnectMode connectMode)
        {
            m_nConnectStatus = EConnectStatus.Connected;
            // The ribbon object exists only for Outlook 14 and later; ribbon callbacks reaching a
            // null m_ribbon throw and are caught and logged.
            if (ERUtils.OutlookVersion >= 14)
            {
                m_ribbon = new ERExplorerRibbon();
            }
            
            // explorer might not have been initialized yet
            if (connectMode == Extensibility.ext_ConnectMode.ext_cm_AfterStartup)
            {
                OnStartupComplete_();
            }
        }

		/// <summary>
		///   Implements the OnAddInsUpdate method of the IDTExtensibility2 interface.
		///   Receives notification that the collection of Add-ins has changed.
		/// </summary>
		/// <param term='custom'>
		///   Array of parameters that are host application specific.
		/// </param>
		/// <seealso class='IDTExtensibility2' />		
		public void OnAddInsUpdate(ref System.Array custom)
		{
		}

		/// <summary>
		///   Implements the OnStartupComplete method of the IDTExtensibility2 interface.
		///   Receives notification that the host application has completed loading.
		/// </summary>
		/// <param term='custom'>
		///   Array of parameters that are host application specific.
		/// </param>
		/// <seealso class='IDTExtensibility2' />
		public void OnStartupComplete(ref System.Array custom)
		{
            // Covers the case where OnConnection deferred setup and GetCustomUI was not called
            // first.
            if (m_nConnectStatus == EConnectStatus.None)
            {
                OnConnection_(ext_ConnectMode.ext_cm_Startup);
            }

            // From Outlook 15 on GetCustomUI may have connected first and started the add-in
            // already (ext_cm_AfterStartup): it is started once.
            if(m_nConnectStatus == EConnectStatus.Connected && AddinApp.Instance == null)
            {
                OnStartupComplete_();
            }
        }

        private void OnStartupComplete_()
        {
            try
            {
                if (!ERUtils.SysConfig_CheckOSVersion("Outlook addin"))
                {
                    return;
                }

                if (!FendeLio.ERUtils.SysConfig_CheckOutlookVersion())
                {
                    return;
                }

                // The invoker is initialized before AddinApp is built, so code running on
                // Outlook's thread can use it.
                STAInvoker.Initialize();
                AddinApp app = new AddinApp(oApp, m_ribbon);
                AddinApp.Instance.StartTrackingNewMails();

                AddinApp.Instance.OnOutlookStartup();
                log.Debug("OnStartupComplete() finished");
            }
            catch (Exception exc)
            {
                log.Fatal(Globals.Lang["ERR_EROLADDIN_UNRECOVERABLE_ON_STARTUP"] + exc.Message, exc);
                try
                {
                    if (AddinApp.Instance != null)
                    {
                        AddinApp.Instance.Terminate();
                    }
                }
                catch
                {
                }
            }
        }

		/// <summary>
		///   Implements the OnBeginShutdown method of the IDTExtensibility2 interface.
		///   Receives notification that the host application is being unloaded.
		/// </summary>
		/// <param term='custom'>
		///   Array of parameters that are host application specific.
		/// </param>
		/// <seealso class='IDTExtensibility2' />
		public void OnBeginShutdown(ref System.Array custom)
		{
            if (AddinApp.Instance != null)
            {
                AddinApp.Instance.Terminate();
            }
		}

		/// <summary>
		///   Implements the OnDisconnection method of the IDTExtensibility2 interface.
		///   Receives notification that the Add-in is being unloaded.
		/// </summary>
		/// <param term='disconnectMode'>
		///   Describes how the Add-in is being unloaded.
		/// </param>
		/// <param term='custom'>
		///   Array of parameters that are host application specific.
		/// </param>
        /// <seealso class='IDTExtensibility2' />
		public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref System.Array custom)
        {
            OnDisconnection();
        }

        /// <summary>
        /// Ordering matters: AddinApp is terminated while Outlook and MAPI objects are still
        /// usable, and only then are they released.
        /// </summary>
        internal void OnDisconnection()
        {
            if (AddinApp.Instance != null)
            {
                AddinApp.Instance.Terminate();
            }
            ERUtils.ReleaseCOM(oApp);
            oApp = null;
            // --- Outlook garbage collection
            try
            {
                 // Cleanup errors are ignored, and MAPIUtils is cleared in any case so later
                 // address book calls return -1.
                 AddinUtils.MAPIUtils.Cleanup();
            }
            catch
            {
            }
            finally
            {
                AddinUtils.MAPIUtils = null;
            }

            m_ribbon = null;
            m_oInstance = null;
            m_nConnectStatus = EConnectStatus.Disconnected;
		
			// Forces collection so released COM wrappers are finalized before Outlook unloads the
			// add-in.
			System.GC.Collect();
        }


        

		#region Ribbon extension methods

        /// <summary>
        /// Outlook may ask for the ribbon XML before any startup event, so the add-in connects here
        /// as if after startup.
        /// </summary>
        public string GetCustomUI(string RibbonID)
        {
            if (m_nConnectStatus == EConnectStatus.None)
            {
                OnConnection_(Extensibility.ext_ConnectMode.ext_cm_AfterStartup);
            }

            try
            {

                // Only the Explorer ribbon is customized; every other ribbon ID gets an empty
                // string, meaning no customization.
                if (RibbonID == "Microsoft.Outlook.Explorer" &&
                    m_ribbon != null)
                {
                    return m_ribbon.Ribbon_GetCustomUI();
                }
                return "";
            }
            catch (Exception exc)
            {
                log.Warn("GetCustomUI", exc);
                return "";
            }
        }

        public void Ribbon_OnLoad(Office2007.IRibbonUI ribbonUI)
        {
            try
            {
                m_ribbon.Ribbon_OnLoad(ribbonUI);
            }
            catch (Exception exc)
            {
                log.Warn("Ribbon_OnLoad", exc);
            }
        }

        public string RibbonControl_GetLabel(Office2007.IRibbonControl control)
        {
            try
            {
                return m_ribbon.RibbonControl_GetLabel(control);
            }
            catch (Exception exc)
            {
                log.Warn("Ribbon_OnLoad", exc);
                return "";
            }
        }

        public string RibbonControl_GetScreentip(Office2007.IRibbonControl control)
        {
            try
            {
                return m_ribbon.RibbonControl_GetScreentip(control);
            }
            catch (Exception exc)
            {
                log.Warn("Ribbon_OnLoad", exc);
                return "";
            }
        }

        public bool RibbonControl_GetVisible(Office2007.IRibbonControl control)
        {
            try
            {
                return m_ribbon.RibbonControl_GetVisible(control);
            }
            catch (Exception exc)
            {
                log.Warn("Ribbon_OnLoad", exc);
                return false;
            }
        }

        public bool RibbonControl_GetEnabled(Office2007.IRibbonControl control)
        {
            try
            {
                return m_ribbon.RibbonControl_GetEnabled(control);
            }
            catch (Exception exc)
            {
                log.Warn("Ribbon_OnLoad", exc);
                return false;
            }
        }

        public IPictureDisp RibbonControl_GetImage(Office2007.IRibbonControl control)
        {
            try
            {
                return m_ribbon.RibbonControl_GetImage(control);
            }
            catch (Exception exc)
            {
                log.Warn("Ribbon_OnLoad", exc);
                return null;
            }
        }

        public void RibbonButton_OnAction(Office2007.IRibbonControl control)
        {
            try
            {
                m_ribbon.RibbonButton_OnAction(control);
            }
            catch (Exception exc)
            {
                log.Warn("Ribbon_OnLoad", exc);
            }
        }

        public void RibbonToggleButton_OnAction(Office2007.IRibbonControl control, bool pressed)
        {
            try
            {
                m_ribbon.RibbonToggleButton_OnAction(control, pressed);
            }
            catch (Exception exc)
            {
                log.Warn("Ribbon_OnLoad", exc);
            }
        }

        public bool RibbonToggleButton_GetPressed(Office2007.IRibbonControl control)
        {
            try
            {
                return m_ribbon.RibbonToggleButton_GetPressed(control);
            }
            catch (Exception exc)
            {
                log.Warn("Ribbon_OnLoad", exc);
                return false;
            }
        }

        public string RibbonDynamicMenu_GetContent(Office2007.IRibbonControl control)
        {
            try
            {
                return m_ribbon.RibbonDynamicMenu_GetContent(control);
            }
            catch (Exception exc)
            {
                log.Warn("Ribbon_OnLoad", exc);
                return "";
            }
        }
        #endregion
    }
}
