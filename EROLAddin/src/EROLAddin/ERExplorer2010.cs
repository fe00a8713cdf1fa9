/*
 * Tracks an Outlook explorer window until it is shown, and tears down its event hookups when it
 * closes. The Activate, FolderSwitch and SelectionChange handlers and a 250 ms timer tick all feed
 * CheckVisible, which acts only while the wait state is Waiting or Waiting2. The window must be
 * seen visible on two separate checks before AddinApp is told through OnExplorer2010Visible. After
 * that the timer is disposed. On Close, Dispose unhooks each stored handler, releases the COM
 * explorer and resets the cached handle and wait state before AddinApp is notified.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Office.Interop.Outlook;
using Redemption;
using FendeLio;
using System.Runtime.InteropServices;

namespace EROLAddin
{
	internal partial class ERExplorer2010
    {
        /// <summary>
        /// Visibility wait states. CheckVisible returns at once in None or Done.
        /// </summary>
        private enum EWaitVisible
        {
            None,
            Waiting,
            Waiting2,
            Done
        }

        private const string dbgMODULENAME = "ERExplorer2010";

		Explorer m_oExplorer = null;
		IntPtr m_hwndExplorer = IntPtr.Zero;
        EWaitVisible m_eWaitVisible = EWaitVisible.None;
        Timer m_tmrWait = null;
		ExplorerEvents_CloseEventHandler m_fnOnClose = null;
		ExplorerEvents_ActivateEventHandler m_fnOnActivate = null;
		ExplorerEvents_FolderSwitchEventHandler m_fnOnFolderSwitch = null;
		ExplorerEvents_SelectionChangeEventHandler m_fnOnSelectionChange = null;
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool IsWindowVisible(IntPtr hWnd);

        public ERExplorer2010(Explorer explorer)
            : this(explorer, false)
        {
        }

		/// <summary>
		/// The window handle is read once through a Redemption SafeExplorer wrapper and then
		/// cached. It returns zero without caching when there is no explorer or the lookup throws,
		/// so later reads try again.
		/// </summary>
		private IntPtr HWND
		{
			get
			{
                SafeExplorer wrap = null;

 				if (m_oExplorer == null)
					return IntPtr.Zero;

				if (m_hwndExplorer != IntPtr.Zero)
					return m_hwndExplorer;

				try 
				{
					wrap = new SafeExplorer();
					wrap.Item = m_oExplorer;
					m_hwndExplorer = new IntPtr((int)wrap.HWnd);
					return m_hwndExplorer;
				}
				catch (System.Exception e)
				{
					Globals.logError("ERExplorer2010.hwndExplorer", e);
					return IntPtr.Zero;
				}
                finally
                {
                    // The wrapper is released on every path, including the successful return
                    // inside the try.
                    if (wrap != null) ERUtils.ReleaseCOM(wrap);
                }
			}
		}

		/// <summary>
		/// Each handler is removed while m_oExplorer is still set, because removal casts it to the
		/// event interface; the explorer itself is released last. Each field is nulled after
		/// release, so a second call does nothing.
		/// </summary>
		public void Dispose()
		{
			if (m_fnOnClose != null)
			{
				(m_oExplorer as ExplorerEvents_Event).Close -= m_fnOnClose;
				ERUtils.ReleaseCOM(m_fnOnClose);
				m_fnOnClose = null;
			}
			if (m_fnOnActivate != null)
			{
				(m_oExplorer as ExplorerEvents_Event).Activate -= m_fnOnActivate;
				ERUtils.ReleaseCOM(m_fnOnActivate);
				m_fnOnActivate = null;
			}
			if (m_fnOnFolderSwitch != null)
			{
				(m_oExplorer as ExplorerEvents_Event).FolderSwitch -= m_fnOnFolderSwitch;
				ERUtils.ReleaseCOM(m_fnOnFolderSwitch);
				m_fnOnFolderSwitch = null;
			}
			if (m_fnOnSelectionChange != null)
			{
				(m_oExplorer as ExplorerEvents_Event).SelectionChange -= m_fnOnSelectionChange;
				ERUtils.ReleaseCOM(m_fnOnSelectionChange);
				m_fnOnSelectionChange = null;
			}
			if (m_oExplorer != null)
			{
				ERUtils.ReleaseCOM(m_oExplorer);
				m_oExplorer = null;
			}
			
			m_tmrWait_Dispose();

			m_hwndExplorer = IntPtr.Zero;
            m_eWaitVisible = EWaitVisible.None;
		}

        private void m_tmrWait_Dispose()
        {
            if (m_tmrWait != null)
            {
                if (m_tmrWait.Enabled) m_tmrWait.Stop();
                m_tmrWait.Dispose();
                m_tmrWait = null;
            }
        }

		public bool IsValid()
		{
			return (m_oExplorer != null);
		}

		private void OnClose()
		{
			Globals.logInfo3("ERExplorer2010.OnClose", "->");
			try
			{
				// Dispose runs before AddinApp is notified, so IsValid already returns false while
				// AddinApp handles the close.
				Dispose();
				AddinApp.Instance.OnExplorer2010Close();
			}
			catch (System.Exception e) 
			{
				Globals.logError("ERExplorer2010.OnClose", e);
			}
		}

		private void OnActivate()
		{
            CheckVisible("Activate");
		}

		private void OnFolderSwitch()
		{
            CheckVisible("FolderSwitch");
		}

		private void OnSelectionChange()
		{
            CheckVisible("SelectionChange");
		}

        private void CheckVisible(string sFunc)
        {
            if (m_eWaitVisible != EWaitVisible.Waiting && m_eWaitVisible != EWaitVisible.Waiting2) return;

            try
            {
                // The timer is created only once and only on the STA thread. On other threads,
                // checks still run from explorer events without it.
                if ((m_tmrWait == null) && FendeLio.STAInvoker.Instance.IsSTAThread())
                {
                    FendeLio.Globals.logInfo3(dbgMODULENAME + ".CheckVisible", "Starting timer at event(" + sFunc + ")"); 
                    m_tmrWait = STAInvoker.Instance.CreateTimer(250);
                    m_tmrWait.Tick += m_tmrWait_OnTick;
                    m_tmrWait.Enabled = true;
                }

                // A zero handle puts Waiting2 back to Waiting, so the two visible checks must both
                // get a handle. For example, Waiting, then visible gives Waiting2, then a zero
                // handle gives Waiting again.
                if (HWND == IntPtr.Zero)
                {
                    m_eWaitVisible = EWaitVisible.Waiting;
                    FendeLio.Globals.logInfo3(dbgMODULENAME + ".CheckVisible", "Explorer is unvisible at event(" + sFunc + ")"); 
                }
                else if (IsWindowVisible(HWND))
                {
                    // The first visible check moves to Waiting2. The next visible check, from an
                    // event or a tick, moves to Done, disposes the timer and calls
                    // OnExplorer2010Visible. Because Done stops later checks, that call happens
                    // once.
                    if (m_eWaitVisible == EWaitVisible.Waiting)
                    {
                        m_eWaitVisible = EWaitVisible.Waiting2;
                        FendeLio.Globals.logInfo3(dbgMODULENAME + ".CheckVisible", "Explorer is first visible at event(" + sFunc + ")) -> waiting second event");
                    }
                    else
                    {
                        FendeLio.Globals.logInfo3(dbgMODULENAME + ".CheckVisible", "Explorer is second visible at event(" + sFunc + ")) -> done");
                        m_eWaitVisible = EWaitVisible.Done;
                        if (m_tmrWait != null) m_tmrWait_Dispose();
                        AddinApp.Instance.OnExplorer2010Visible(this);
                    }
                }
            }
            catch (System.Exception e)
            {
                FendeLio.Globals.logError(dbgMODULENAME + ".CheckVisible", e);
            }

        }

        /// <summary>
        /// Each tick repeats the check, so the window becomes Done even if no further explorer
        /// event fires.
        /// </summary>
        private void m_tmrWait_OnTick(object sender, EventArgs e)
        {
            CheckVisible("OnTick");
        }
    }
}
