/*
 * Provides two Windows Forms pieces: a label that can draw its text justified, and a shared
 * progress window that shows only after a delay. The label measures each word with the paint
 * Graphics. It fills lines greedily, then pads the gaps of every full line with extra spaces
 * before drawing the whole string at once. The progress form is one lazily created instance. Start
 * arms a timer and the wait cursor, and updates from other threads are posted to the STA thread.
 * Stop resets the range to 0..100, hides the form and restores the cursor.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.ComponentModel;
using FendeLio.Constraint;
using FendeLio.AddinComm;

namespace FendeLio.Gui
{
    /// <summary>
    /// Label whose OnPaint redraws text that is wider than the control, widening the gaps between
    /// words so that each full line spans the label width.
    /// </summary>
    public class JustifiedTextLabel : Label
    {
        /// <summary>
        /// Width of one space in the current font, measured once and cached until OnFontChanged
        /// clears it.
        /// </summary>
        private float? spaceWidth = null;
        private bool justifyEnabled = true;
        StringFormat strFormat = StringFormat.GenericDefault;

        public JustifiedTextLabel()
            : base()
        {
        }

        [DefaultValue(true)]
        public bool JustifyText
        {
            get
            {
                return justifyEnabled;
            }
            set
            {
                justifyEnabled = value;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Rectangle r = new Rectangle(0, 0, this.Size.Width, this.Size.Height);
            // Text that fits on one line keeps the plain base painting.
            if ((justifyEnabled) && (!string.IsNullOrEmpty(this.Text)))
            {
                //check string length
                SizeF totalTextSize = e.Graphics.MeasureString(this.Text, this.Font, Int32.MaxValue, strFormat);
                if (totalTextSize.Width > r.Width)
                {
                    // Repaints the background over what base.OnPaint already drew, so the
                    // justified text does not overlap the plain text.
                    this.OnPaintBackground(e);

                    int width = r.Width;
                    StringBuilder justifiedText = new StringBuilder(this.Text.Length + 10);
                    Graphics g = e.Graphics;
                    string[] words = this.Text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                    string textLine = null;
                    StringBuilder line;
                    string lineVersion;
                    float textLineSize;
                    // iLastWordInLine is the first word of the line being built, and iWord is the
                    // next word to try.
                    for (int iWord = 0, iLastWordInLine = 0; iWord < words.Length; )
                    {
                        line = new StringBuilder(width / 3);
                        lineVersion = string.Empty;
                        // Adds words one at a time. textLine keeps the previous version that still
                        // fit, and lineVersion holds the newest attempt. The loop stops at the
                        // first overflow or when the words run out.
                        do
                        {
                            textLine = lineVersion;
                            // Only the very first pass still holds the string.Empty reference, so
                            // no leading space goes before the first word.
                            if (!object.ReferenceEquals(lineVersion, string.Empty))
                                line.Append(' ');
                            line.Append(words[iWord]);
                            lineVersion = line.ToString();
                            textLineSize = g.MeasureString(lineVersion, this.Font, Int32.MaxValue, strFormat).Width;
                            iWord++;
                        } while ((textLineSize <= width) && (iWord < words.Length));

                        // The last word overflowed and the line holds at least one earlier word.
                        // The words up to iWord-2 are justified, and the loop restarts at the
                        // overflowing word so it opens the next line.
                        if ((textLineSize > width) && (iLastWordInLine < iWord - 1))
                        {
                            JustifyLine(justifiedText, g, width, textLine, words, iLastWordInLine, iWord - 2);
                            iWord = iLastWordInLine = iWord - 1;
                        }
                        else
                        {
                            // Covers the final line that fits, and a single word too wide for any
                            // line. Both are appended unjustified.
                            justifiedText.Append(lineVersion);
                            iLastWordInLine = iWord;
                        }
                    }

                    g.DrawString(justifiedText.ToString(), this.Font, new SolidBrush(this.Enabled ? this.ForeColor : SystemColors.GrayText),
                        r, strFormat);
                }
            }
        }

        /// <summary>
        /// Appends words[from..to] to builder. Every gap gets one normal space plus a share of the
        /// spaces that fit into the width left over after textLine.
        /// </summary>
        private void JustifyLine(StringBuilder builder, Graphics g, int width, string textLine, string[] words, int from, int to)
        {
            if (!spaceWidth.HasValue)
            {
                // Measured as the difference between "x x" and "xx", which isolates the space
                // width from any padding MeasureString adds.
                spaceWidth = g.MeasureString("x x", this.Font, Int32.MaxValue, strFormat).Width -
                    g.MeasureString("xx", this.Font, Int32.MaxValue, strFormat).Width;
            }

            SizeF textLineSize = g.MeasureString(textLine, this.Font, Int32.MaxValue, strFormat);
            // Counts how many whole extra spaces fit in the slack. For example, width 200, a line
            // of 170 and a space width of 4 give 30/4 = 7.
            int space = (int)((width - textLineSize.Width) / spaceWidth.Value);

            int numSpaces, numSeparators;
            for (; from <= to; from++)
            {
                numSeparators = to - from;
                builder.Append(words[from]);

                if (numSeparators > 0)
                {
                    // Each gap takes the rounded-up share of the spaces left over the gaps left.
                    // With 5 spaces and 4 words the gaps get 2, 2 and 1 extra, each plus the base
                    // space. The last word gets a single trailing space.
                    numSpaces = space / numSeparators + (space % numSeparators == 0 ? 0 : 1);
                    space -= numSpaces;
                    numSpaces++;
                }
                else
                {
                    numSpaces = 1;
                }
                builder.Append(' ', numSpaces);
            }
        }

        protected override void OnFontChanged(EventArgs e)
        {
            // The cached space width belongs to the old font, so it is cleared and measured again
            // on the next justified paint.
            spaceWidth = null;
            base.OnFontChanged(e);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// Shared progress dialog. Callers start it, report steps or values, and stop it. The window
    /// appears only once the delay set in Start has passed.
    /// </summary>
    public class FormProgress : Form
    {
        private enum IDC : int
        {
            ARROW = 32512,
            WAIT = 32514
        }

        /// <summary>
        /// Default delay in milliseconds before the window becomes visible.
        /// </summary>
        public const int ShowFormAfter = 3000;
        private static FormProgress inst = null;
        /// <summary>
        /// Built once in the constructor, giving callers one stable delegate instance that stops
        /// the progress when a command completes.
        /// </summary>
        public readonly FendeLio.AddinComm.CmdCompleted StopOnCmdCompletedDelegate;
        private delegate void PerformStepDelegate(string info);
        private delegate void SetProgressDelegate(string info, int progress);
        private PerformStepDelegate performStepDelegate;
        private SetProgressDelegate setProgressDelegate;

        private IContainer components;
        private ProgressBar progress;
        private Label lblText;
        private System.Windows.Forms.Timer timer;
        private Label lblIcon;

        [DllImport("user32.dll")]
        private static extern IntPtr LoadCursor(IntPtr hInstance, uint lpCursorName);

        [DllImport("user32.dll")]
        private static extern IntPtr LoadCursor(IntPtr hInstance, string lpCursorName);

        [DllImport("user32.dll")]
        private static extern IntPtr SetCursor(IntPtr hCursor);

        /// <summary>
        /// Created on first access. Deinit disposes it, and a later access builds a new one.
        /// </summary>
        public static FormProgress Instance
        {
            get
            {
                if (inst == null)
                {
                    inst = new FormProgress();
                }
                return inst;
            }
        }

        public static void Deinit()
        {
            if (inst != null)
            {
                inst.Dispose();
                inst = null;
            }
        }

        private DateTime? startTime = null;
        private FormProgress()
        {
            InitializeComponent();

            lblIcon.Image = SystemIcons.Information.ToBitmap();
            // Puts the new form into the reset state: range 0..100, hidden, timer stopped.
            Stop();
            Globals.Lang.LocalizeForm(this);

            StopOnCmdCompletedDelegate = new FendeLio.AddinComm.CmdCompleted(StopOnCmdCompleted);
            performStepDelegate = new PerformStepDelegate(PerformStepInternal);
            setProgressDelegate = new SetProgressDelegate(SetProgressInternal);
        }

        public int Maximum
        {
            get
            {
                return progress.Maximum;
            }
            set
            {
                progress.Maximum = value;
            }
        }

        public int Minimum
        {
            get
            {
                return progress.Minimum;
            }
            set
            {
                progress.Minimum = value;
            }
        }

        public int Step
        {
            get
            {
                return progress.Step;
            }
            set
            {
                progress.Step = value;
            }
        }

        public string Info
        {
            get
            {
                return lblText.Text;
            }
        }

        public int Progress
        {
            get
            {
                return progress.Value;
            }
        }

        //returns TRUE if gui is visible
        private bool ShowGuiIfNeeded()
        {
            // A Forms timer ticks only when the message loop runs. This check lets progress calls
            // made while the thread is busy still show the form once the delay has passed.
            // startTime is null while stopped or in wait-cursor-only mode, so nothing shows then.
            if (startTime.HasValue)
            {
                if (DateTime.UtcNow.Subtract(startTime.Value).TotalMilliseconds >= timer.Interval)
                {
                    timer_Tick(this, null);
                    return true;
                }
            }
            return false;
        }

        private void SetProgressInternal(string info, int progress)
        {
            if (info != null)
            {
                lblText.Text = info;
                // Update forces an immediate repaint, since the thread may not return to the
                // message loop before the next call.
                lblText.Update();
            }
            // Values outside 0..Maximum leave the bar unchanged. This is how the -1 passed by
            // SetProgress(string) updates only the text.
            if ((progress >= 0) && (progress <= Maximum))
            {
                this.progress.Value = progress;
                this.progress.Update();
            }
            ShowGuiIfNeeded();
        }

        private void PerformStepInternal(string info)
        {
            if (info != null)
            {
                lblText.Text = info;
                lblText.Update();
            }
            progress.PerformStep();
            progress.Update();
            ShowGuiIfNeeded();
        }

        public void SetProgress(string info, int progress)
        {
            // Calls from other threads are queued to the STA thread with BeginInvoke, so they
            // return before the update is applied.
            if (!STAInvoker.Instance.IsSTAThread())
            {
                STAInvoker.Instance.BeginInvoke(setProgressDelegate, info, progress);
                return;
            }
            SetProgressInternal(info, progress);
        }

        public void SetProgress(string info)
        {
            SetProgress(info, -1);
        }

        public void SetProgress(int progress)
        {
            SetProgress(null, progress);
        }

        private void PerformStep(string info)
        {
            if (!STAInvoker.Instance.IsSTAThread())
            {
                STAInvoker.Instance.BeginInvoke(performStepDelegate, info);
                return;
            }
            PerformStepInternal(info);
        }

        public void PerformStep(string format, params object[] args)
        {
            PerformStep(string.Format(format, args));
        }

        public void PerformStep()
        {
            PerformStep(null);
        }

        public void Start()
        {
            Start(ShowFormAfter, true);
        }

        public void StartWaitCursorOnly()
        {
            Start(-1, true);
        }

        public void Start(int steps)
        {
            Start(null, steps);
        }

        public void Start(string info)
        {
            // Stop resets the range before the text is set, so the bar starts empty on 0..100.
            Start(ShowFormAfter, true);
            SetProgressInternal(info, 0);
        }

        public void StartDbg(string info)
        {
            Start(1, true);
            SetProgressInternal(info, 0);
        }

        public void Start(string info, int steps)
        {
            this.Minimum = 0;
            this.Maximum = steps;
            this.Step = 1;
            SetProgressInternal(info, 0);
            // fullStop is false here, so the range and text set above are not reset by Stop.
            Start(ShowFormAfter, false);
        }

        public void Start(int showAfter, bool fullStop)
        {
            // A full stop resets range and text. Otherwise only a pending timer and the start time
            // are cleared.
            if (fullStop)
            {
                Stop();
            }
            else
            {
                if (startTime != null)
                {
                    timer.Stop();
                    startTime = null;
                }
            }

            System.Windows.Forms.Application.UseWaitCursor = true;

            // A delay of 0 shows the form at once. A negative delay sets only the wait cursor and
            // leaves startTime null, so the form never appears.
            if (showAfter == 0)
            {
                startTime = DateTime.UtcNow;
                timer_Tick(this, null);
            }
            else
            {
                if (showAfter > 0)
                {
                    startTime = DateTime.UtcNow;
                    timer.Interval = showAfter;
                    timer.Start();
                }
            }
        }

        //resumes progress bar
        public void Resume(string info, int steps)
        {
            this.Minimum = 0;
            this.Maximum = steps;
            this.Step = 1;
            SetProgressInternal(info, 0);

            // Restarts the delay only when no progress session is active. A running session keeps
            // its original start time.
            if (startTime == null)
            {
                Start(ShowFormAfter, false);
            }
        }

        public void Stop()
        {
            Stop(true);
        }

        private void Stop(bool setMaxProgress)
        {
            // Fills the bar to Maximum first, then resets everything below.
            if (setMaxProgress)
            {
                SetProgressInternal(null, this.Maximum);
            }
            timer.Stop();
            // Cleared before the SetProgressInternal call below, so that call cannot make the form
            // visible again.
            startTime = null;
            this.Visible = false;

            this.Minimum = 0;
            this.Maximum = 100;
            SetProgressInternal(string.Empty, 0);
            this.Step = 1;

            System.Windows.Forms.Application.UseWaitCursor = false;
            Cursor.Current = Cursors.Default;
        }

        public void Stop_STA()
        {
            // Posts Stop to the STA thread, so it can be called from any thread.
            STAInvoker.Instance.BeginInvoke(new STAInvoker.SimpleDelegate(this.Stop));
        }

        private void StopOnCmdCompleted(AddinCommManager manager, ACMessage cmd)
        {
            this.Stop_STA();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Stopped first so the timer fires only once per Start.
            timer.Stop();
            this.Visible = true;
            this.TopMost = true;
            this.Refresh();
            this.Focus();
        }

        private void FormProgress_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing by the user only hides and resets the form, and the close is cancelled so
            // the shared instance stays usable. The bar is not filled to Maximum first.
            Stop(false);
            e.Cancel = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormProgress));
            this.progress = new System.Windows.Forms.ProgressBar();
            this.lblText = new System.Windows.Forms.Label();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.lblIcon = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // progress
            // 
            resources.ApplyResources(this.progress, "progress");
            this.progress.Name = "progress";
            this.progress.UseWaitCursor = true;
            // 
            // lblText
            // 
            resources.ApplyResources(this.lblText, "lblText");
            this.lblText.Name = "lblText";
            this.lblText.UseWaitCursor = true;
            // 
            // timer
            // 
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // lblIcon
            // 
            resources.ApplyResources(this.lblIcon, "lblIcon");
            this.lblIcon.Name = "lblIcon";
            this.lblIcon.UseWaitCursor = true;
            // 
            // FormProgress
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblIcon);
            this.Controls.Add(this.lblText);
            this.Controls.Add(this.progress);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormProgress";
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.UseWaitCursor = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormProgress_FormClosing);
            this.ResumeLayout(false);
        }
    }
}
