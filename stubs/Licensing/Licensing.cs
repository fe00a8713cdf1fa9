// Stand-in for the maker's licensing library (the native library behind ForTeam.Licensing.Wrapper),
// which does not exist here. It ALWAYS REFUSES: the product is never activated and no trial is
// running (Check() is false, GetRest() is 0 trial days). It makes no key, reads none and calls
// no server. What follows from that (the add-in's activation state, what the tray shows) is
// decided by the add-in's own code.
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace ForTeam.Licensing.Wrapper
{
    public class CLib4Team
    {
        /// <summary>Is the product activated? Never.</summary>
        public bool Check() { return false; }

        /// <summary>Days left of the trial: none is running.</summary>
        public int GetRest() { return 0; }

        /// <summary>The About box: the product's texts and its licence state.</summary>
        public virtual void ShowAbout()
        {
            MessageBox.Show(AboutText() + "Not activated. No trial is running.", "About");
        }

        protected virtual string AboutText() { return ""; }

        /// <summary>Adds "About..." to the Help menu of an explorer's menu bar.</summary>
        public void AddAboutMenu(Explorer explorer)
        {
            foreach (CommandBar bar in explorer.CommandBars)
                foreach (CommandBarControl c in bar.Controls)
                    if (c is CommandBarPopup && c.Caption.Replace("&", "") == "Help")
                    {
                        CommandBarButton about = (CommandBarButton)((CommandBarPopup)c).Controls.Add(MsoControlType.msoControlButton);
                        about.Caption = "About...";
                        about.Click += delegate (CommandBarButton ctrl, ref bool cancel) { ShowAbout(); };
                        return;
                    }
        }
    }

    public class CLib4TeamEx : CLib4Team
    {
        /// <summary>Texts of the library's dialogs, filled in by OnSetLanguage.</summary>
        public class ResParamsWrp
        {
            public string Comments { get; set; }
            public string FileDescription { get; set; }
            public string LegalCopyright { get; set; }
        }

        public enum EDialog { eCredits, eAbout }
        public enum EDialogEvent { eInit, eButtonClick }
        public enum ButtonID { IDOK = 1, IDCANCEL = 2 }
        public enum WizardPage { eFirst }

        public delegate void QuickStartHandler();
        public delegate void SetLanguageHandler(ResParamsWrp rp);
        public delegate void LanguageHandler(ref string langId);
        public delegate void ReportHandler(ref string otherLog);
        public delegate void DialogEventHandler(IntPtr hwnd, EDialog dialog, EDialogEvent dialogEvent, IntPtr wParam, IntPtr lParam, ref int result);

        /// <summary>The library's own dialogs (quick start, report, credits) are never shown by this
        /// stand-in, so these three are never raised.</summary>
        public event QuickStartHandler OnQuickStart;
        public event ReportHandler OnReport;
        public event DialogEventHandler OnDialogEvent;
        /// <summary>Asked for the language and the texts when the About box is shown.</summary>
        public event LanguageHandler OnLanguage;
        public event SetLanguageHandler OnSetLanguage;

        /// <summary>The host has started.</summary>
        public void InitComplete() { }

        /// <summary>Would pack the logs into the report; there is no report here.</summary>
        public void CompressLogs(ref string otherLog, bool deleteOld, object reserved) { }

        protected override string AboutText()
        {
            string lang = "EN";
            if (OnLanguage != null) OnLanguage(ref lang);
            ResParamsWrp rp = new ResParamsWrp();
            if (OnSetLanguage != null) OnSetLanguage(rp);
            return string.Concat(new[] { rp.FileDescription, rp.Comments, rp.LegalCopyright }.Where(t => !string.IsNullOrEmpty(t)).Select(t => t + "\n")) + "\n";
        }
    }
}
