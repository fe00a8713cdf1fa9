/*
 * Holds process-wide settings and the logging entry points, all static and loaded lazily: each
 * cached field is null until its property is first read, then keeps its value until a setter
 * replaces it. Settings live under one registry path through the private Reg* helpers, some with a
 * machine-wide fallback. Every log* wrapper funnels into log_, which filters by the ERLogLevel
 * property, prefixes the source and an optional number, and hands the text to one lazily created
 * ERLogger. The registry helpers log through logError themselves, so reading the log level can log
 * while that level is still being loaded.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using System.Security.AccessControl;
using Microsoft.Win32;
using FendeLio.Logging;
using FendeLio.Properties;

namespace FendeLio {
    public static partial class Globals {
        public const string REG_PATH = @"Software\braveBex\EmailResponder";
        private const string REG_PARAM_DEBUG = "Debug";
        private const string REG_PARAM_LOG_LEVEL = "LogLevel";
        private const string dbgMODULENAME = "Globals";

        /// <summary>
        /// Created on the first message that passes the level filter in log_.
        /// </summary>
        private static ERLogger m_log_ = null;
        /// <summary>
        /// Null means not loaded yet; the matching property fills it from the registry on first
        /// read.
        /// </summary>
        private static ERLogLevel? m_pnLogLevel = null;
        private static bool? m_bIsDebug = null;
        private static bool? m_bDebugButton = null;

        #region "Icons"

        public static Icon MainIcon16x16 {
            get {
                return Resources.Icon_16;
            }
        }

        public static Icon MainIcon32x32 {
            get {
                return Resources.Icon_32;
            }
        }

        #endregion

        #region "HelpUi"

        /// <summary>
        /// Hands the context ID to ERUtils.ShowHelp and returns 0 whatever that call does.
        /// </summary>
        public static int ShowContextHelp(string strContextID) {
            ERUtils.ShowHelp(strContextID);
            return 0;
        }

        #endregion

        #region "Debug"

        public static bool IsDebug {
            get {
                // Computed once and cached in m_bIsDebug; later reads return the cached value.
                if (m_bIsDebug is null) {
                    try {
                        m_bIsDebug = false;
                    }
                    catch (DivideByZeroException) {
                        m_bIsDebug = true;
                    }
                }
                return (bool)m_bIsDebug;
            }
        }

        public static bool DebugButton {
            get {
                if (m_bDebugButton is null) {
                    // Any nonzero DWORD counts as true; a missing key or value yields 0, so false.
                    // Cached after the first read, so later registry edits are not seen until the
                    // setter runs.
                    m_bDebugButton = (RegReadDWORD(Registry.CurrentUser, REG_PATH, REG_PARAM_DEBUG, 0) != 0);
                }
                return (bool)m_bDebugButton;
            }
            // Updates the cache and the per-user registry value together, writing 1 or 0; if the
            // write fails, RegWriteDWORD logs it and the cache still holds the new value.
            set {
                m_bDebugButton = value;
                RegWriteDWORD(Registry.CurrentUser, REG_PATH, REG_PARAM_DEBUG, (value ? 1 : 0));
            }
        }

        public static int FromDebug_cboForm_SelectedIndex {
            get {
                // Not cached: every get reads the registry, returning 0 when the key or value is
                // absent.
                return RegReadDWORD(Registry.CurrentUser, REG_PATH, "Debug.cboForm.SelectedIndex", 0);
            }
            set {
                RegWriteDWORD(Registry.CurrentUser, REG_PATH, "Debug.cboForm.SelectedIndex", value);
            }
        }

        #endregion

        #region "Language"

        public static string GetAppPath() {
            // Uses the location of the assembly running this code; Lang passes this directory to
            // ERLang.InitEx.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        private static ERLang m_lang = null;
        public static ERLang Lang {
            get {
                // Built and initialized once on first access; every later caller shares this
                // instance.
                if (m_lang is null) {
                    m_lang = new ERLang();
                    m_lang.InitEx(GetAppPath(), "EmailResponder");
                }
                return m_lang;
            }
        }

        public static string RegLangID {
            get {
                // Returns "EN" when both the per-user and machine-wide values are missing or
                // empty; the setter writes only the per-user value.
                return RegReadStringCULM(REG_PATH, "LANG", "EN");
            }
            set {
                RegWriteString(Registry.CurrentUser, REG_PATH, "LANG", value);
            }
        }

        public static string RegLangFilename {
            get {
                // Current user only, with an empty string when absent.
                return RegReadString(Registry.CurrentUser, REG_PATH, "LANG_", "");
            }
            set {
                RegWriteString(Registry.CurrentUser, REG_PATH, "LANG_", value);
            }
        }

        #endregion

        #region "LogFile"

        #region "App Path"

        /// <summary>
        /// Builds the log folder from the user's AppData value in the Shell Folders key plus a
        /// fixed subfolder, creating it if needed. If the key or value is missing or empty, or an
        /// exception is raised before the path is set, it falls back to the folder of the running
        /// executable.
        /// </summary>
        public static string GetAppLogPath() {
            var strPath = "";
            try {
                var rk = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders");
                if ((rk != null)) {
                    var strValue = (string)rk.GetValue("AppData", "");
                    if (((strValue != null) && strValue.Length > 0)) {
                        strPath = strValue + @"\4Team\EmailResponder";
                        Directory.CreateDirectory(strPath);
                    }
                }
            }
            catch (Exception e) {
                logError("Globals.GetAppLogPath", e);
            }
            if ((strPath.Length == 0))
                strPath = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            return strPath;
        }

        #endregion

        public static ERLogLevel ERLogLevel {
            get {
                if (m_pnLogLevel is null) {
                    // Holds the default while the registry is read, so a log call made by the
                    // read uses it instead of reading again.
                    m_pnLogLevel = ERLogLevel.loglMin;
                    // The nested call is evaluated first: the machine-wide value becomes the
                    // default for the per-user read, so precedence is current user, then local
                    // machine, then loglMin.
                    m_pnLogLevel = (ERLogLevel)RegReadDWORD(Registry.CurrentUser, REG_PATH, REG_PARAM_LOG_LEVEL, RegReadDWORD(Registry.LocalMachine, REG_PATH, REG_PARAM_LOG_LEVEL, (int)ERLogLevel.loglMin));
                }
                return (ERLogLevel)m_pnLogLevel;
            }
            set {
                // Writes only the per-user value, which wins over any machine-wide value on the
                // next registry read.
                m_pnLogLevel = value;
                RegWriteDWORD(Registry.CurrentUser, REG_PATH, REG_PARAM_LOG_LEVEL, (int)(value));
            }
        }

        #region "Log Writing"

        /// <summary>
        /// The number suffix chooses the level at which a message is kept: 1 uses loglMin, 2 and
        /// the unnumbered form use loglAverage, 3 uses loglFull. Passing null for args keeps the
        /// text out of string.Format.
        /// </summary>
        public static void logInfo(string sFrom, string sDesc) {
            log_(sFrom, FendeLio.Logging.LogLevel.INFO, ERLogLevel.loglAverage, null, sDesc, null);
        }

        public static void logInfo1(string sFrom, string sDesc) {
            log_(sFrom, FendeLio.Logging.LogLevel.INFO, ERLogLevel.loglMin, null, sDesc, null);
        }

        public static void logInfo2(string sFrom, string sDesc) {
            log_(sFrom, FendeLio.Logging.LogLevel.INFO, ERLogLevel.loglAverage, null, sDesc, null);
        }

        public static void logInfo3(string sFrom, string sDesc) {
            log_(sFrom, FendeLio.Logging.LogLevel.INFO, ERLogLevel.loglFull, null, sDesc, null);
        }

        /// <summary>
        /// The Ex forms treat sFormat as a composite format string filled from args, so literal
        /// braces in it must be doubled.
        /// </summary>
        public static void logInfoEx(string sFrom, string sFormat, params object[] args) {
            log_(sFrom, FendeLio.Logging.LogLevel.INFO, ERLogLevel.loglAverage, null, sFormat, args);
        }

        public static void logInfoEx1(string sFrom, string sFormat, params object[] args) {
            log_(sFrom, FendeLio.Logging.LogLevel.INFO, ERLogLevel.loglMin, null, sFormat, args);
        }

        public static void logInfoEx2(string sFrom, string sFormat, params object[] args) {
            log_(sFrom, FendeLio.Logging.LogLevel.INFO, ERLogLevel.loglAverage, null, sFormat, args);
        }

        public static void logInfoEx3(string sFrom, string sFormat, params object[] args) {
            log_(sFrom, FendeLio.Logging.LogLevel.INFO, ERLogLevel.loglFull, null, sFormat, args);
        }

        /// <summary>
        /// Warnings and errors are all logged at loglMin, so they pass the filter whenever
        /// ERLogLevel is at least loglMin.
        /// </summary>
        public static void logWarning(string sFrom, string sDesc) {
            log_(sFrom, FendeLio.Logging.LogLevel.WARN, ERLogLevel.loglMin, null, sDesc, null);
        }

        public static void logWarning(string sFrom, string sDesc, int lNum) {
            log_(sFrom, FendeLio.Logging.LogLevel.WARN, ERLogLevel.loglMin, lNum, sDesc, null);
        }

        public static void logWarningEx(string sFrom, string sFormat, params object[] args) {
            log_(sFrom, FendeLio.Logging.LogLevel.WARN, ERLogLevel.loglMin, null, sFormat, args);
        }

        public static void logError(string sFrom, Exception e) {
            log_(sFrom, FendeLio.Logging.LogLevel.ERROR, ERLogLevel.loglMin, null, e.ToString(), null);
        }

        public static void logError(string sFrom, Exception e, string sAddDesc) {
            // Both strings go in as format arguments, so braces in the exception text are not
            // parsed; the output is the exception text, a newline and a tab, then sAddDesc.
            log_(sFrom, FendeLio.Logging.LogLevel.ERROR, ERLogLevel.loglMin, null, "{0}\n\t{1}", e.ToString(), sAddDesc);
        }

        public static void logError(string sFrom, string sDesc) {
            log_(sFrom, FendeLio.Logging.LogLevel.ERROR, ERLogLevel.loglMin, null, sDesc, null);
        }

        /// <summary>
        /// lNum appears in parentheses after the source, e.g. sFrom "Mail.Send", lNum 5, sDesc
        /// "timeout" gives "Mail.Send: (5) timeout".
        /// </summary>
        public static void logError(string sFrom, int lNum, string sDesc) {
            log_(sFrom, FendeLio.Logging.LogLevel.ERROR, ERLogLevel.loglMin, lNum, sDesc, null);
        }

        public static void logError(string sFrom, int lNum, string sDesc, string sAddDesc) {
            log_(sFrom, FendeLio.Logging.LogLevel.ERROR, ERLogLevel.loglMin, lNum, "{0}\n\t{1}", sDesc, sAddDesc);
        }

        /// <summary>
        /// Logs only when the condition is false, as an error numbered 0, giving text such as "X:
        /// (0) ASSERT FAILED - ...".
        /// </summary>
        public static void logAssert(bool bAssert, string sFrom, string sDesc) {
            if (!bAssert) {
                logError(sFrom, 0, "ASSERT FAILED - " + sDesc);
            }
        }

        /// <summary>
        /// Filters first: reading ERLogLevel here may trigger the registry load on the first call.
        /// Only messages whose level is at or below the configured level are formatted and written.
        /// </summary>
        private static void log_(string sFrom, FendeLio.Logging.LogLevel nType, ERLogLevel nLevel, int? pnErrNo, string sDescFormat, params object[] args) {
            if ((nLevel <= ERLogLevel)) {
                // Example: sFrom "X" with pnErrNo null gives "X: "; with pnErrNo 7 it gives "X:
                // (7) ".
                var sDesc = (pnErrNo is null ? string.Format("{0}: ", sFrom) : string.Format("{0}: ({1}) ", sFrom, pnErrNo));
                // A null args array appends the description verbatim; otherwise it is formatted,
                // and a format that does not match args makes string.Format throw FormatException
                // out of the log call.
                sDesc += (args is null ? sDescFormat : string.Format(sDescFormat, args));
                if (m_log_ is null) {
                    m_log_ = new FendeLio.Logging.ERLogger(typeof(Globals));
                }

                m_log_.LogFormatEx(LogInformUser.No, nType, null, sDesc, null);
            }
        }

        #endregion

        #endregion

        #region "Registry"

        /// <summary>
        /// Returns the default when the key is missing (without logging) or the value is absent; a
        /// value that is not a DWORD fails the int cast, is logged, and the default is returned.
        /// </summary>
        private static int RegReadDWORD(RegistryKey rkRoot, string strRegPath, string strName, int dwDefault) {
            var dwValue = dwDefault;
            var rk = rkRoot.OpenSubKey(strRegPath);
            if (rk != null) {
                try {
                    dwValue = (int)rk.GetValue(strName, dwDefault);
                }
                catch (Exception ex) {
                    logError("Globals.RegReadDWORD", ex, strRegPath + @"\" + strName);
                    dwValue = dwDefault;
                }
            }
            return dwValue;
        }

        /// <summary>
        /// CreateSubKey opens the key or creates the whole path, so a write also works when the key
        /// does not exist yet; any failure is logged and reported as false.
        /// </summary>
        private static bool RegWriteDWORD(RegistryKey rkRoot, string strRegPath, string strName, int dwValue) {
            try {
                var rk = rkRoot.CreateSubKey(strRegPath);
                rk.SetValue(strName, dwValue, RegistryValueKind.DWord);
            }
            catch (Exception ex) {
                logError("Globals.RegWriteDWORD", ex, strRegPath + @"\" + strName);
                return false;
            }
            return true;
        }

        private static string RegReadStringCULM(string strRegPath, string sName, string sDefault) {
            // währst der Installation sind die Reg.Einstellungen im LOCAL_MACHINE hinterlegt
            // im UserContext dürfen diese nicht geändert werden, deshalb lesen wir die UserSettings aus den CurrentUser
            var s = RegReadString(Registry.CurrentUser, strRegPath, sName, "");
            // An empty per-user string counts as unset, so it cannot override the machine-wide
            // value.
            if (string.IsNullOrEmpty(s))
                s = RegReadString(Registry.LocalMachine, strRegPath, sName, "");
            if (!string.IsNullOrEmpty(s))
                return s;
            return sDefault;
        }

        /// <summary>
        /// Same pattern as RegReadDWORD: a missing key or value gives the default silently, and a
        /// non-string value fails the cast, is logged, and gives the default.
        /// </summary>
        private static string RegReadString(RegistryKey rkRoot, string strRegPath, string strName, string sDefault) {
            var strValue = sDefault;
            var rk = rkRoot.OpenSubKey(strRegPath);
            if (rk != null) {
                try {
                    strValue = (string)rk.GetValue(strName, sDefault);
                }
                catch (Exception ex) {
                    logError("Globals.RegReadString", ex, strRegPath + @"\" + strName);
                    strValue = sDefault;
                }
            }
            return strValue;
        }

        /// <summary>
        /// Stores the value as REG_SZ, creating the key path if needed; returns false after logging
        /// on failure.
        /// </summary>
        private static bool RegWriteString(RegistryKey rkRoot, string strRegPath, string strName, string sValue) {
            try {
                var rk = rkRoot.CreateSubKey(strRegPath);
                rk.SetValue(strName, sValue, RegistryValueKind.String);
            }
            catch (Exception ex) {
                logError("Globals.RegWriteString", ex, strRegPath + @"\" + strName);
                return false;
            }
            return true;
        }

        #endregion

    }
}
