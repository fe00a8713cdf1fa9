using System.Windows.Forms;

namespace ERService.Gui
{
    /// <summary>
    /// Context menu that forwards WM_QUERYENDSESSION to EndSessionEvent, so a tray application can
    /// react before Windows ends the session.
    /// </summary>
    public class ContextMenuStripWithEndSession : ContextMenuStrip
    {
        /// <summary>
        /// Message is passed by ref so handlers can set m.Result before default processing.
        /// </summary>
        public delegate void EndSessionEventHandler(ref Message m);

        /// <summary>
        /// The WM_QUERYENDSESSION constant is used to identify WM_QUERYENDSESSION requests, 
        /// which can be sent by applications and the operating system to indicate to other
        /// applications that the current session is shutting down.
        /// </summary>
        /// <remarks>
        /// wParam -- This parameter is not used.
        /// lParam -- This parameter is not used.
        /// Return Value -- An application should return TRUE to indicate it can be terminated before the session
        ///                 ends; otherwise, return FALSE.
        ///                 When a process receives the WM_QUERYENDSESSION message, it can return TRUE (causing 
        ///                 the system to send a WM_ENDSESSION message) or return FALSE to prevent the termination.
        /// </remarks>
        private const int WM_QUERYENDSESSION = 0x0011;
        public event EndSessionEventHandler EndSessionEvent;

        public ContextMenuStripWithEndSession() : base() { }
        public ContextMenuStripWithEndSession(System.ComponentModel.IContainer container) : base(container) { }

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case WM_QUERYENDSESSION:
                    // Skipped when no handler is attached; the message then goes straight to
                    // default processing.
                    if (EndSessionEvent != null) EndSessionEvent(ref m);
                    break;
            }

            // Runs after the handlers for every message, including WM_QUERYENDSESSION, so default
            // handling still sees any change to m.
            base.WndProc(ref m);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // contextMenuStripWithEndSession
            // 
            this.ResumeLayout(false);
        }
    }
}
