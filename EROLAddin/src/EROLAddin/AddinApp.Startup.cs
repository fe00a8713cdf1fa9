using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using FendeLio;
using FendeLio.Logging;
using EROLAddin.Gui;
using EROLAddin.Messages;
using ForTeam.Licensing.Wrapper;

namespace EROLAddin
{
	/// <summary>
	/// The add-in's start: its Outlook and Redemption objects, the licence state, the comm
	/// manager and the event hookups (the rest of the class is in AddinApp.cs).
	/// </summary>
	internal sealed partial class AddinApp
	{
		public AddinApp(Microsoft.Office.Interop.Outlook.Application app, ERExplorerRibbon ribbon)
		{
			inst = this;
			log = new ERLogger(typeof(AddinApp));
			appStateLock = new object();
			appState = FendeLioAppState.ActivationStatusUnknown;

			OApp = app;
			OSession = app.GetNamespace("MAPI");
			// Redemption works on Outlook's own MAPI logon
			RdoSession = new Redemption.RDOSession();
			RdoSession.MAPIOBJECT = OSession.MAPIOBJECT;
			olVBstoreID = DefaultStoreID;
			settings = new AddinSettingStore();

			// The licence: activated or a trial running gives Ready, anything else the trial is over
			m_lib4team = new CLib4TeamEx();
			m_lib4team.OnQuickStart += Lib4Team_OnQuickStart;
			m_lib4team.OnSetLanguage += Lib4Team_OnSetLanguage;
			m_lib4team.OnLanguage += Lib4Team_OnLanguage;
			m_lib4team.OnReport += Lib4Team_OnReport;
			m_lib4team.OnDialogEvent += Lib4Team_OnDialogEvent;
			activationState = m_lib4team.Check() || m_lib4team.GetRest() != 0 ? FendeLioAppState.Ready : FendeLioAppState.TrialOver;
			log.InfoFormat("Activation state: {0}", activationState);

			ACommManager = new OLCommManager(OnCommStateChange, SetAppState);
			newMailProc = new NewMailProcessor();
			m_CalendarStatus = new CalendarStatusProvider(ACommManager);
			authLauncherService = new AutoERLauncherService();
			sendReceiveNowService = new RunOnceService(5000, new RunOnceService.CondDelegate(SendReceiveNowDelegate));
			configureUIInternal = ConfigureUIInternal;

			m_delegateOutlookQuit = OnOutlookQuit;
			((ApplicationEvents_Event)app).Quit += m_delegateOutlookQuit;
			m_explorers = app.Explorers;
			m_explorers_OnNewExplorerDelegate = m_explorers_OnNewExplorer;
			m_explorers.NewExplorer += m_explorers_OnNewExplorerDelegate;

			// Outlook 2010 and later have the ribbon, older ones a command bar in each explorer
			m_ribbon = ribbon;
			if (ERUtils.OutlookVersion >= 14)
				m_explorers2010 = new List<ERExplorer2010>();
			else
				barList = new List<ERCommandBar>();
		}

		/// <summary>The explorers open before the add-in started get their UI here; later ones in m_explorers_OnNewExplorer.</summary>
		private void InitializeERCommandBar()
		{
			foreach (Explorer explorer in m_explorers)
			{
				Lib4Team_InitComplete();
				if (barList != null)
					new ERCommandBar(explorer).ConfigureUIInternal(false);
				if (m_explorers2010 != null)
					m_explorers2010.Add(new ERExplorer2010(explorer));
			}
		}
	}
}
