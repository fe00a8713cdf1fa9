using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;

namespace FendeLio
{
    /// <summary>
    /// Helpers shared by the core, the add-in and the tray program: product names and versions,
    /// help, XML reading, COM release, process lookups and system checks.
    /// </summary>
    public static class ERUtils
    {
        public const string AppName = "Email Responder";
        public const string AppLongName = "Outlook e-Mail Responder";
        private const string HelpFileName = "EmailResponder.chm";

        /// <summary>The value COM methods take for an omitted optional argument.</summary>
        public static readonly object COMMissingArg = Missing.Value;

        public static Version AppVersion
        {
            get { return typeof(ERUtils).Assembly.GetName().Version; }
        }

        public static string AppVersionString
        {
            get { return AppVersion == null ? "" : AppVersion.ToString(); }
        }

        public static string AppNameAndVersion()
        {
            return AppName + " " + AppVersionString;
        }

        /// <summary>The folder that holds ERService.exe (and the core library beside it).</summary>
        public static string ERInstallRoot
        {
            get { return Path.GetDirectoryName(FileUri2Filename(typeof(ERUtils).Assembly.CodeBase)); }
        }

        public static string FileUri2Filename(string codeBase)
        {
            Uri uri;
            if (Uri.TryCreate(codeBase, UriKind.Absolute, out uri) && uri.IsFile)
                return uri.LocalPath;
            return codeBase;
        }

        public static int OutlookVersion
        {
            get { return OutlookSettings.OutlookVersion; }
        }

        #region Help

        public static void ShowHelp(string topic)
        {
            ShowHelp((Control)null, topic);
        }

        public static void ShowHelp(IWin32Window owner, string topic)
        {
            ShowHelp(owner as Control, topic);
        }

        public static void ShowHelp(Control owner, string topic)
        {
            string file = Path.Combine(ERInstallRoot, HelpFileName);
            try
            {
                if (!File.Exists(file))
                {
                    MessageBox.Show(owner, string.Format(Globals.Lang["ERR_HELP_FILE_NOT_FOUND"], file, topic), AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                Help.ShowHelp(owner, file, HelpNavigator.Topic, topic);
            }
            catch (Exception e)
            {
                Globals.logError("ERUtils.ShowHelp", e);
            }
        }

        /// <summary>Shows the help page that fits the application state.</summary>
        public static void ShowMainHelp(FendeLioAppState state)
        {
            switch (state)
            {
                case FendeLioAppState.ActivationInitFailed:
                case FendeLioAppState.TrailIsOver:
                    ShowHelp("Purchase_and_Registration.htm");
                    break;
                case FendeLioAppState.Ready:
                    ShowHelp("Outlook_e-Mail_Responder.htm");
                    break;
                default:
                    ShowHelp("About_Outlook_e-Mail_Responder.htm");
                    break;
            }
        }

        #endregion

        #region Xml

        /// <summary>Moves to the next element; throws when it is not <paramref name="name"/>.</summary>
        public static void XmlVerifyCurrentElement(XmlReader reader, string name)
        {
            reader.MoveToContent();
            if (reader.NodeType != XmlNodeType.Element || reader.Name != name)
                throw new ERXmlNotFoundException();
        }

        /// <summary>Skips the current element with all its content.</summary>
        public static void XmlSkipElement(XmlReader reader)
        {
            reader.Skip();
        }

        /// <summary>Moves to the next element after the current node; false at an end tag or the end.</summary>
        public static bool XmlMoveToNext(XmlReader reader)
        {
            reader.Read();
            while (!reader.EOF && reader.NodeType != XmlNodeType.Element)
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                    return false;
                reader.Read();
            }
            return !reader.EOF;
        }

        /// <summary>
        /// Skips what is left inside the element of the given depth and reads its end tag; true when
        /// unexpected content had to be skipped.
        /// </summary>
        public static bool XmlReadUpToElementEnd(XmlReader reader, int depth)
        {
            bool skipped = false;
            while (!reader.EOF && !(reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth))
            {
                if (reader.NodeType == XmlNodeType.Element || reader.NodeType == XmlNodeType.Text)
                    skipped = true;
                if (reader.NodeType == XmlNodeType.Element && reader.Depth == depth && reader.IsEmptyElement)
                {
                    reader.Read();
                    return skipped;
                }
                reader.Read();
            }
            if (!reader.EOF)
                reader.Read();
            return skipped;
        }

        #endregion

        #region COM and processes

        /// <summary>Releases a COM object; anything else (managed objects, delegates, null) is left alone.</summary>
        public static void ReleaseCOM(object o)
        {
            if (o != null && Marshal.IsComObject(o))
                Marshal.ReleaseComObject(o);
        }

        /// <summary>
        /// Process IDs of a program, by executable name with or without ".exe", case-insensitive. A
        /// managed program run by Mono is found by its command line.
        /// </summary>
        private static int[] FindProcesses(string exe)
        {
            string name = Path.GetFileNameWithoutExtension(exe);
            var ids = new System.Collections.Generic.List<int>();
            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    if (string.Equals(p.ProcessName, name, StringComparison.OrdinalIgnoreCase))
                        ids.Add(p.Id);
                    else if (Environment.OSVersion.Platform == PlatformID.Unix && File.Exists("/proc/" + p.Id + "/cmdline"))
                    {
                        string[] args = File.ReadAllText("/proc/" + p.Id + "/cmdline").Split('\0');
                        for (int i = 0; i < args.Length && i < 4; i++)
                            if (args[i].Length > 0 && !args[i].StartsWith("-") &&
                                string.Equals(Path.GetFileNameWithoutExtension(args[i]), name, StringComparison.OrdinalIgnoreCase) &&
                                (i == 0 || args[i].EndsWith(".exe", StringComparison.OrdinalIgnoreCase)))
                            {
                                ids.Add(p.Id);
                                break;
                            }
                            // Only the runtime and its options come before the program (not e.g. "timeout 9 mono X.exe").
                            else if (!args[i].StartsWith("-") && !Path.GetFileName(args[i]).StartsWith("mono"))
                                break;
                    }
                }
                catch (Exception) { }
            }
            return ids.ToArray();
        }

        public static bool IsProcessRunning(string exe)
        {
            return FindProcesses(exe).Length > 0;
        }

        /// <summary>The ID of a running process of that name, 0 when none runs.</summary>
        public static int GetProcessIDByName(string exe)
        {
            int[] ids = FindProcesses(exe);
            return ids.Length > 0 ? ids[0] : 0;
        }

        /// <summary>
        /// True when another process runs the program this process runs; <paramref name="pid"/> is
        /// its ID, or this process's ID when none.
        /// </summary>
        public static bool IsAnotherInstanceRunning(out uint pid)
        {
            Process current = Process.GetCurrentProcess();
            string exe = Path.GetFileName(FileUri2Filename(Assembly.GetEntryAssembly() != null ? Assembly.GetEntryAssembly().CodeBase : current.MainModule.FileName));
            foreach (int id in FindProcesses(exe))
                if (id != current.Id)
                {
                    pid = (uint)id;
                    return true;
                }
            pid = (uint)current.Id;
            return false;
        }

        [DllImport("user32.dll")]
        private static extern bool AllowSetForegroundWindow(uint dwProcessId);

        /// <summary>Lets the given process bring its window to the front (Windows only).</summary>
        public static void AllowSetForegroundWindow(int pid)
        {
            try
            {
                AllowSetForegroundWindow((uint)pid);
            }
            catch (Exception) { }
        }

        #endregion

        #region System requirements

        /// <summary>False (after telling the user) when the operating system is not supported.</summary>
        public static bool SysConfig_CheckOSVersion(string what)
        {
            OperatingSystem os = Environment.OSVersion;
            bool ok = os.Platform == PlatformID.Unix || (os.Platform == PlatformID.Win32NT && os.Version.Major >= 5);
            if (!ok)
                MessageBox.Show(string.Format(Globals.Lang["ERR_UNSUPPORTED_OS"], what, os), AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            return ok;
        }

        /// <summary>False (after telling the user) when the Outlook version is not supported.</summary>
        public static bool SysConfig_CheckOutlookVersion()
        {
            bool ok = OutlookVersion >= 9;
            if (!ok)
                MessageBox.Show(string.Format(Globals.Lang["ERR_UNSUPPORTED_OUTLOOK"], OutlookVersion), AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            return ok;
        }

        #endregion

        #region Files

        public static DirectoryInfo CreateTempDirectory()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            return Directory.CreateDirectory(path);
        }

        public static string ConcatPath(string path1, string path2)
        {
            return Path.Combine(path1, path2);
        }

        #endregion
    }
}
