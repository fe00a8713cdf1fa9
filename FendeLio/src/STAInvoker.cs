using System;
using System.Threading;
using System.Windows.Forms;

namespace FendeLio
{
    /// <summary>
    /// Runs code on the UI (STA) thread that called <see cref="Initialize"/>: inline when already on
    /// it, else marshalled through a hidden control; that thread needs a message loop.
    /// </summary>
    public class STAInvoker : IDisposable
    {
        public delegate void SimpleDelegate();

        private static STAInvoker instance;
        private readonly Control control;
        private readonly Thread thread;

        private STAInvoker()
        {
            thread = Thread.CurrentThread;
            control = new Control();
            control.CreateControl();
            IntPtr handle = control.Handle;
        }

        /// <summary>Binds the invoker to the calling thread; call it on the UI thread before the first use.</summary>
        public static void Initialize()
        {
            if (instance == null || instance.thread != Thread.CurrentThread)
                instance = new STAInvoker();
        }

        public static STAInvoker Instance
        {
            get { return instance; }
        }

        public bool IsSTAThread()
        {
            return Thread.CurrentThread == thread;
        }

        /// <summary>Throws when called off the STA thread.</summary>
        public void Assert()
        {
            if (!IsSTAThread())
                throw new APIUsageException("The call must be made on the STA thread");
        }

        public void Invoke(SimpleDelegate method)
        {
            Invoke(method, null);
        }

        public object Invoke(Delegate method, object[] args)
        {
            if (IsSTAThread())
                return method.DynamicInvoke(args);
            return control.Invoke(method, args);
        }

        public IAsyncResult BeginInvoke(SimpleDelegate method)
        {
            return BeginInvoke((Delegate)method);
        }

        public IAsyncResult BeginInvoke(Delegate method, params object[] args)
        {
            return control.BeginInvoke(method, args);
        }

        /// <summary>A timer whose ticks run on the STA thread.</summary>
        public System.Windows.Forms.Timer CreateTimer(int interval)
        {
            if (!IsSTAThread())
                return (System.Windows.Forms.Timer)Invoke(new Func<int, System.Windows.Forms.Timer>(CreateTimer), new object[] { interval });
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = interval;
            return timer;
        }

        public void Dispose()
        {
            if (instance == this)
                instance = null;
            control.Dispose();
        }
    }
}
