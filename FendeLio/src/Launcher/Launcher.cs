/*
 * Starts an external executable and optionally waits, up to a timeout, for other code to signal
 * that the launch has finished, showing progress either in a FormLauncher window or as a tray
 * balloon. LaunchER and LaunchOL pick a path and texts and hand them to LaunchInternal.
 * LaunchInternal validates the path, asks the user, checks whether the program is already running,
 * and starts the process. The wait itself runs in LauncherThread, either on a new thread or on the
 * caller's thread. It blocks on threadEvent until Unblock is called or the timeout passes, then
 * sets result, hides the GUI, raises LaunchedEvent and clears isBlocked. Nothing here resets
 * threadEvent, so once Unblock has been called, every later wait on the same instance returns at
 * once.
 */
using System;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.Remoting;
using System.Threading;

namespace FendeLio.Launcher
{
    public class Launcher
    {
        #region Constructors
        /// <summary>
        /// A null systrayIcon makes every message use FormLauncher windows and MessageBoxes instead
        /// of balloons.
        /// </summary>
        public Launcher(string executable, string questionText, IsRunningTester isRunningProc, string unableToStartText, NotifyIcon systrayIcon, string successText)
        {
            this.executable = executable;
            this.questionText = questionText;
            this.unableToStartText = unableToStartText;
            this.systrayIcon = systrayIcon;
            this.isRunningProc = isRunningProc;
            this.successText = successText;

            // The handler is kept in a field so the same delegate instance can be added to and
            // later removed from BalloonTipClosed.
            this.balloonTipClosedDelegate = new EventHandler(systrayIcon_BalloonTipClosed);
        }
        public Launcher(string executable, string questionText, IsRunningTester isRunningProc, string unableToStartText)
            : this(executable, questionText, isRunningProc, unableToStartText, null, null)
        {
        }
        public Launcher(string executable)
            : this(executable, null, null, null)
        {
        }
        public Launcher()
            : this(null)
        {
        }
        #endregion
        #region Properties
        public Process LaunchedProcess
        {
            get
            {
                return process;
            }
        }
        public bool IsBlocked
        {
            get
            {
                return isBlocked;
            }
        }
        public LauncherResult Result
        {
            get
            {
                // While the wait thread is still running this returns UNKNOWN, so a caller polling
                // during an async launch never sees an earlier or half-set result.
                if (!IsBlocked)
                    return this.result;
                else
                    return LauncherResult.UNKNOWN;
            }
        }
        #endregion
        #region Delegates
        public delegate void LaunchCompleted(Launcher launcher);
        public delegate bool IsRunningTester();
        #endregion
        #region Events
        public event LaunchCompleted LaunchedEvent;
        #endregion
        #region Private methods
        /// <summary>
        /// A process that has already exited 100 ms after starting counts as a failed start and
        /// yields null, just like a null returned by Process.Start.
        /// </summary>
        private Process LaunchProcess()
        {
            Process process = Process.Start(executable);
            Thread.Sleep(100);
            if ((process != null) && (!process.HasExited))
                return process;
            else
                return null;
        }
        static private bool IsPathValid(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                // nem volt megadva
                return false;
            }
            if (!File.Exists(path))
            {
                // az adott útvonal nem létezik
                return false;
            }
            
            return true;
        }
        static private bool AskQuestion(string questionText)
        {
            DialogResult result = MessageBox.Show(questionText, ERUtils.AppName,
                 MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
            return result == DialogResult.Yes;
        }
        /// <summary>
        /// Without a tray icon, a modal request shows the form blocking and a non-modal one opens
        /// it on a new thread. With a tray icon, the balloon stays up for milisecs ms, and a modal
        /// request waits in BlockUntilLaunched instead.
        /// </summary>
        private void ShowGUI(string title, string text, bool modal)
        {
            if (systrayIcon == null)
            {
                this.form = new FormLauncher(title, text);

                if (modal)
                    form.ShowForm(true);
                else
                    form.ShowNonModalNewThread();
            }
            else
            {
                systrayIcon.BalloonTipIcon = ToolTipIcon.Info;
                systrayIcon.BalloonTipTitle = title;
                systrayIcon.BalloonTipText = text;

                systrayIcon.BalloonTipClosed += this.balloonTipClosedDelegate;
                systrayIcon.ShowBalloonTip(this.milisecs);

                if (modal)
                    BlockUntilLaunched();
            }
        }
        /// <summary>
        /// Detaches itself and drops the tray icon, so any later message from this instance falls
        /// back to MessageBox or form output. The lock keeps this consistent with HideGUI running
        /// on the launcher thread.
        /// </summary>
        void systrayIcon_BalloonTipClosed(object sender, EventArgs e)
        {
            lock (this)
            {
                if (systrayIcon != null)
                {
                    systrayIcon.BalloonTipClosed -= this.balloonTipClosedDelegate;
                    systrayIcon = null;
                }
            }
        }
        /// <summary>
        /// This runs on the thread that did the wait. The lock is released before form.Invoke,
        /// which runs CloseForm on the form's own thread.
        /// </summary>
        private void HideGUI()
        {
            Monitor.Enter(this);
            if (this.form != null)
            {
                Monitor.Exit(this);
                this.form.Invoke(new InvokeDelegate(this.form.CloseForm));
                // The error is shown only after the progress form has closed, and only when a
                // failure text was supplied.
                if ((this.result != LauncherResult.OK) && (!string.IsNullOrEmpty(this.unableToStartText)))
                    ShowError(this.unableToStartText);
            }
            else if (this.systrayIcon != null)
            {
                if (this.result != LauncherResult.OK)
                {
                    if (!string.IsNullOrEmpty(this.unableToStartText))
                        ShowError(this.unableToStartText);
                }
                else if (!string.IsNullOrEmpty(this.successText))
                {
                    this.systrayIcon.BalloonTipIcon = ToolTipIcon.Info;
                    this.systrayIcon.BalloonTipText = this.successText;
                    // On success the same tray icon is reused for a five-second balloon before it
                    // is detached below.
                    this.systrayIcon.ShowBalloonTip(5000);
                }
                Monitor.Exit(this);
                // Called directly here, so the icon is detached even if the user never closes the
                // balloon. The lock has already been released.
                systrayIcon_BalloonTipClosed(this, null);
            }
            else
                Monitor.Exit(this);
        }
        private void ShowError(string error)
        {
            if (systrayIcon == null)
            {
                MessageBox.Show(error, ERUtils.AppName,
                         MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
            else
            {
                systrayIcon.BalloonTipIcon = ToolTipIcon.Error;
                systrayIcon.BalloonTipTitle = ERUtils.AppLongName;
                systrayIcon.BalloonTipText = error;

                systrayIcon.ShowBalloonTip(2000);
            }
        }
        /// <summary>
        /// int.MaxValue stands for an endless wait. Example: with milisecs = 3000 and no Unblock
        /// within 3 s, result becomes TIMEOUT_EXPIRED.
        /// </summary>
        private void LauncherThread()
        {
            if (this.milisecs == int.MaxValue)
            {
                this.threadEvent.WaitOne();// infinite timeout
                this.result = LauncherResult.OK;
            }
            else if (this.threadEvent.WaitOne(this.milisecs, false))
                this.result = LauncherResult.OK;
            else
                this.result = LauncherResult.TIMEOUT_EXPIRED;

            // A dead process overrides both OK and TIMEOUT_EXPIRED, because the check runs after
            // the wait ends.
            if (this.process.HasExited)
                this.result = LauncherResult.PROCESS_DIED;

            HideGUI();
            if (this.LaunchedEvent != null)
                this.LaunchedEvent(this);

            // isBlocked is cleared only after LaunchedEvent returns. In an async launch, handlers
            // that read Result therefore still get UNKNOWN.
            this.isBlocked = false;
        }
        /// <summary>
        /// Steps run in this order: path check, question, already-running test, start. A milisecs
        /// of zero or less returns OK right after the start without waiting. Otherwise formTitle
        /// decides between GUI and no GUI, and async decides between a new thread and the caller's
        /// thread.
        /// </summary>
        private LauncherResult LaunchInternal(string execPath, bool async, int milisecs, string formTitle, string formText)
        {
            // csak akkor csináljunk valamit, ha a paraméterül megadott útvonal érvényes és elfogadjuk
            if (IsPathValid(execPath))
            {
                if (!string.IsNullOrEmpty(this.questionText))
                    if (!AskQuestion(this.questionText))
                    {
                        this.result = LauncherResult.USER_DECLINED;
                        return this.result;
                    }

                if (this.isRunningProc != null && this.isRunningProc())
                {
                    this.result = LauncherResult.IS_ALREADY_RUNNING;
                    return this.result;
                }

                // Storing the path means a later LaunchER on this instance starts the same file
                // instead of the default ERService.exe.
                executable = execPath;
                this.process = LaunchProcess();

                if (this.process != null)
                {
                    if (milisecs <= 0)
                    {
                        // visszatérés sikeres indítás után
                        this.result = LauncherResult.OK;
                    }
                    else
                    {
                        this.milisecs = milisecs;
                        if (!string.IsNullOrEmpty(formTitle))
                        {
                            // ha akarunk GUI-t, akkor mindenképp különálló szál a launcher szál
                            this.launcherThread = new Thread(LauncherThread);
                            // isBlocked is set before Start so that Result and BlockUntilLaunched
                            // see the pending state even before the thread has run.
                            this.isBlocked = true;
                            this.launcherThread.Start();

                            // The GUI is modal only for synchronous calls, where ShowGUI itself
                            // blocks until the wait thread finishes.
                            ShowGUI(formTitle, formText, !async);
                            if (async)
                                this.result = LauncherResult.UNKNOWN;
                            else
                                // a ShowGUI blokkolt, azaz a szálnak végeztével lehetővé válik az indítási eredmény
                                this.result = BlockUntilLaunched();
                        }
                        else
                        {
                            if (async)
                            {
                                // nincs GUI, async hívás, max miliszec-ig várunk egy szálon
                                this.launcherThread = new Thread(LauncherThread);
                                this.isBlocked = true;
                                this.launcherThread.Start();
                                this.result = LauncherResult.UNKNOWN;
                            }
                            else
                            {
                                // nincs GUI, szinkron hívás, max miliszec-ig várunk a hívó szálon
                                LauncherThread();
                                this.result = Result;
                            }
                        }
                    }
                }
                else
                    // nem sikerül elindítani a processt
                    this.result = LauncherResult.PROCESS_DIED;
            }
            else
                // a megadott path érvénytelen
                this.result = LauncherResult.INVALID_PATH;

            return this.result;
        }
        #endregion
        #region Public methods
        /// <summary>
        /// Joins only a wait thread that is still marked as blocked. Otherwise it returns the
        /// current Result straight away.
        /// </summary>
        public LauncherResult BlockUntilLaunched()
        {
            if (this.launcherThread != null && this.IsBlocked)
                this.launcherThread.Join();
            return this.Result;
        }

        /// <summary>
        /// With no executable set, the default is ERService.exe under ERInstallRoot. If both are
        /// empty, the path stays empty and the result is INVALID_PATH.
        /// </summary>
        public LauncherResult LaunchER(bool async, int milisecs, bool showGUI)
        {
            string path = executable;
            if (string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(ERUtils.ERInstallRoot))
                path = Path.Combine(ERUtils.ERInstallRoot, "ERService.exe");

            if (showGUI)
                return LaunchInternal(
                    path,
                    async,
                    milisecs,
                    string.Format(Globals.Lang["LID_LAUNCH_ER_TITLE"], ERUtils.AppName),
                    string.Format(Globals.Lang["LID_LAUNCH_ER_BODY"], ERUtils.AppName));
            else
                return LaunchInternal(path, async, milisecs, null, null);
        }
        /// <summary>
        /// A title is always passed, so any positive milisecs shows the progress GUI.
        /// </summary>
        public LauncherResult LaunchOL(bool async, int milisecs)
        {
            return LaunchInternal(OutlookSettings.GetOutlookPath(), async, milisecs,
                Globals.Lang["LID_LAUNCH_OL_TITLE"],
                Globals.Lang["LID_LAUNCH_OL_BODY"]);
        }
        /// <summary>
        /// The event is a manual-reset one and stays set, so a waiting LauncherThread wakes with OK
        /// and any later wait on this instance succeeds at once.
        /// </summary>
        public void Unblock()
        {
            threadEvent.Set();
        }
        #endregion
        #region Fields
        NotifyIcon systrayIcon;
        string executable;
        string questionText;
        string unableToStartText;
        string successText;
        LauncherResult result;
        Process process;
        bool isBlocked;
        /// <summary>
        /// Serves both as the wait timeout and as the duration of the progress balloon.
        /// </summary>
        int milisecs;
        FormLauncher form;
        IsRunningTester isRunningProc;
        Thread launcherThread;
        ManualResetEvent threadEvent = new ManualResetEvent(false);
        EventHandler balloonTipClosedDelegate;
        #endregion
        private delegate void InvokeDelegate();
    }
}
