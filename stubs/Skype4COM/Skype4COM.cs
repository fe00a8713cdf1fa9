// Stand-in for SKYPE4COMLib, the COM bridge of the Skype client (neither exists here).
// The "Skype client" is a state file, whose path is the environment variable SKYPE4COM_STATE
// (default: ~/.skype4com/state). No file: Skype is not running. Its first line is the current
// user's online status (Online, Away, DoNotDisturb, NotAvailable, Offline, SkypeMe, SkypeOut, with or
// without the "ols" prefix); an optional second line is the user's answer to an attach request
// (Success, PendingAuthorization or Refused; default Success). The file may change at any time:
// it is read once a second and the events are raised when what it says changes.
// Like a COM class, SkypeClass is created only when it is registered: HKCR\CLSID\{CLSID}\InprocServer32
// (or LocalServer32) names an existing file (README: the stand-in's registry setup).
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

namespace SKYPE4COMLib
{
    public enum TAttachmentStatus
    {
        apiAttachUnknown = -1,
        apiAttachSuccess,
        apiAttachPendingAuthorization,
        apiAttachRefused,
        apiAttachNotAvailable,
    }

    public enum TOnlineStatus { olsUnknown, olsOffline, olsOnline, olsAway, olsNotAvailable, olsDoNotDisturb, olsSkypeMe, olsSkypeOut }

    public interface User
    {
        TOnlineStatus OnlineStatus { get; }
    }

    public interface Client
    {
        bool IsRunning { get; }
        void Start(bool minimized, bool nosplash);
    }

    public delegate void _ISkypeEvents_AttachmentStatusEventHandler(TAttachmentStatus Status);
    public delegate void _ISkypeEvents_OnlineStatusEventHandler(User pUser, TOnlineStatus Status);

    public interface _ISkypeEvents_Event
    {
        event _ISkypeEvents_AttachmentStatusEventHandler AttachmentStatus;
        event _ISkypeEvents_OnlineStatusEventHandler OnlineStatus;
    }

    public class SkypeClass : _ISkypeEvents_Event, Client, User
    {
        private bool attachRequested;
        private TAttachmentStatus lastAttach = TAttachmentStatus.apiAttachUnknown;
        private TOnlineStatus lastOnline = TOnlineStatus.olsUnknown;
        private readonly Timer watcher;

        private event _ISkypeEvents_AttachmentStatusEventHandler attachmentStatusEvent;
        private event _ISkypeEvents_OnlineStatusEventHandler onlineStatusEvent;

        event _ISkypeEvents_AttachmentStatusEventHandler _ISkypeEvents_Event.AttachmentStatus
        {
            add { attachmentStatusEvent += value; }
            remove { attachmentStatusEvent -= value; }
        }

        event _ISkypeEvents_OnlineStatusEventHandler _ISkypeEvents_Event.OnlineStatus
        {
            add { onlineStatusEvent += value; }
            remove { onlineStatusEvent -= value; }
        }

        /// <summary>The class id under which the stand-in is registered (ProgID Skype4COM.Application).</summary>
        public const string CLSID = "{9E135F41-6138-49B8-97B0-A2DF66DD2771}";

        public SkypeClass()
        {
            if (!IsRegistered("InprocServer32") && !IsRegistered("LocalServer32"))
                throw new COMException("Class not registered", unchecked((int)0x80040154)); // REGDB_E_CLASSNOTREG
            watcher = new Timer(delegate { Poll(); }, null, 1000, 1000);
        }

        private static bool IsRegistered(string server)
        {
            string file = Registry.GetValue(@"HKEY_CLASSES_ROOT\CLSID\" + CLSID + @"\" + server, "", null) as string;
            return !string.IsNullOrEmpty(file) && File.Exists(file);
        }

        public static string StateFile
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("SKYPE4COM_STATE");
                return string.IsNullOrEmpty(path)
                    ? Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".skype4com"), "state")
                    : path;
            }
        }

        private static string[] ReadState()
        {
            try { return File.Exists(StateFile) ? File.ReadAllLines(StateFile) : null; }
            catch (IOException) { return null; }
        }

        private static T Parse<T>(string[] state, int line, string prefix, T fallback) where T : struct
        {
            T value;
            if (state == null || state.Length <= line)
                return fallback;
            string text = state[line].Trim();
            return Enum.TryParse(text, true, out value) || Enum.TryParse(prefix + text, true, out value) ? value : fallback;
        }

        public Client Client { get { return this; } }

        public User CurrentUser { get { return this; } }

        public bool IsRunning { get { return ReadState() != null; } }

        /// <summary>Starts "Skype": creates the state file with the user online.</summary>
        public void Start(bool minimized, bool nosplash)
        {
            if (IsRunning)
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(StateFile));
            File.WriteAllText(StateFile, "Online\n");
        }

        public void Attach(int protocol, bool wait)
        {
            attachRequested = true;
            Poll();
        }

        public TAttachmentStatus AttachmentStatus
        {
            get { return GetAttachmentStatus(ReadState()); }
        }

        private TAttachmentStatus GetAttachmentStatus(string[] state)
        {
            if (!attachRequested)
                return TAttachmentStatus.apiAttachUnknown;
            if (state == null)
                return TAttachmentStatus.apiAttachNotAvailable;
            return Parse(state, 1, "apiAttach", TAttachmentStatus.apiAttachSuccess);
        }

        /// <summary>The current user's status; read only by an attached program.</summary>
        public TOnlineStatus OnlineStatus
        {
            get
            {
                string[] state = ReadState();
                if (GetAttachmentStatus(state) != TAttachmentStatus.apiAttachSuccess)
                    throw new InvalidOperationException("Not attached to Skype");
                return Parse(state, 0, "ols", TOnlineStatus.olsUnknown);
            }
        }

        private void Poll()
        {
            string[] state = ReadState();
            TAttachmentStatus attach = GetAttachmentStatus(state);
            TOnlineStatus online = attach == TAttachmentStatus.apiAttachSuccess ? Parse(state, 0, "ols", TOnlineStatus.olsUnknown) : TOnlineStatus.olsOffline;
            bool attachChanged, onlineChanged;
            lock (watcher)
            {
                attachChanged = attach != lastAttach;
                onlineChanged = online != lastOnline;
                lastAttach = attach;
                lastOnline = online;
            }
            if (attachChanged && attachmentStatusEvent != null)
                attachmentStatusEvent(attach);
            if (onlineChanged && attach == TAttachmentStatus.apiAttachSuccess && onlineStatusEvent != null)
                onlineStatusEvent(this, online);
        }
    }
}
