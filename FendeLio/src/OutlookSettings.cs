/*
 * Reads from the registry the version and executable path registered for the Outlook.Application
 * class, and a first-day-of-week option stored under that version. OutlookVersion parses the
 * version from the CurVer value and caches it; RegPathOutlookOption builds the options key from
 * it, and FirstDOW reads through that key, falling back to the current culture. GetOutlookPath
 * resolves the class's CLSID and then its LocalServer32 value through advapi32 calls, so it can
 * choose the 64-bit or 32-bit registry view, and falls back to a bare executable name. Errors are
 * logged through Globals and replaced by defaults.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.IO;
using FendeLio;
using FendeLio.Properties;

namespace FendeLio {
    public static class OutlookSettings {
        private const string dbgMODULENAME = "OutlookSettings";

        /// <summary>
        /// Predefined root key handles; unchecked lets values above int.MaxValue become negative
        /// ints, which IntPtr sign-extends on 64-bit, matching how the Windows headers define these
        /// handles.
        /// </summary>
        private static IntPtr HKEY_LOCAL_MACHINE = new IntPtr(unchecked((int)0x80000002));
        private static IntPtr HKEY_CURRENT_USER = new IntPtr(unchecked((int)0x80000001));
        private static IntPtr HKEY_CLASSES_ROOT = new IntPtr(unchecked((int)0x80000000));

        /// <summary>
        /// Access mask bits for RegOpenKeyEx; the WOW64 flags select the 64-bit or 32-bit registry
        /// view. Only QueryValue and the two WOW64 flags are used here.
        /// </summary>
        [Flags]
        private enum RegSAM {
            QueryValue = 0x0001,
            SetValue = 0x0002,
            CreateSubKey = 0x0004,
            EnumerateSubKeys = 0x0008,
            Notify = 0x0010,
            CreateLink = 0x0020,
            WOW64_32Key = 0x0200,
            WOW64_64Key = 0x0100,
            WOW64_Res = 0x0300,
            Read = 0x00020019,
            Write = 0x00020006,
            Execute = 0x00020019,
            AllAccess = 0x000f003f
        }


        /// <summary>
        /// Sequential layout mirrors the native SYSTEM_INFO so the API can fill it; only
        /// wProcessorArchitecture is read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SYSTEM_INFO {
            public ushort wProcessorArchitecture;
            public ushort wReserved;
            public uint dwPageSize;
            public IntPtr lpMinimumApplicationAddress;
            public IntPtr lpMaximumApplicationAddress;
            public UIntPtr dwActiveProcessorMask;
            public uint dwNumberOfProcessors;
            public uint dwProcessorType;
            public uint dwAllocationGranularity;
            public ushort wProcessorLevel;
            public ushort wProcessorRevision;
        }

        [DllImport("kernel32.dll")]
        static extern void GetNativeSystemInfo(ref SYSTEM_INFO lpSystemInfo);

        [DllImport("kernel32.dll")]
        static extern void GetSystemInfo(ref SYSTEM_INFO lpSystemInfo);


        /// <summary>
        /// No CharSet is given, so strings marshal as ANSI and the ANSI entry points are bound,
        /// which is why returned data is read with PtrToStringAnsi.
        /// </summary>
        [DllImport("Advapi32.dll")]
        static extern int RegOpenKeyEx(IntPtr hKey, string lpSubKey, uint ulOptions, int samDesired, out IntPtr phkResult);

        [DllImport("Advapi32.dll")]
        static extern int RegCloseKey(IntPtr hKey);

        [DllImport("Advapi32.dll")]
        static extern int RegQueryValueEx(IntPtr hKey, string lpValueName, int lpReserved, ref uint lpType, IntPtr lpData, ref uint lpcbData);


        public static DayOfWeek FirstDOW {
            get {
                // -1 marks a missing or unreadable value; valid values run from 0 (Sunday) to 6
                // (Saturday), e.g. 1 maps to Monday.
                int pnFirstDOW = RegReadDWORD(Registry.CurrentUser, RegPathOutlookOption + @"\Calendar", "FirstDOW", -1);
                // Anything outside that range, including -1, uses the current culture's first day.
                // If OutlookVersion is -1, the path contains "-1.0", the key is not found, and the
                // same fallback applies.
                if ((pnFirstDOW < 0) || (pnFirstDOW > (int)DayOfWeek.Saturday)) {
                    return System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
                }
                return (DayOfWeek)pnFirstDOW;
            }
        }

        private static bool IsWinX64() {
            SYSTEM_INFO systemInfo = new SYSTEM_INFO();
            // GetNativeSystemInfo needs version 5.1 or later; for a 32-bit process on 64-bit
            // Windows it reports the real architecture, while GetSystemInfo reports the emulated
            // one.
            if ((Environment.OSVersion.Version.Major > 5) || ((Environment.OSVersion.Version.Major == 5) && (Environment.OSVersion.Version.Minor >= 1))) {
                GetNativeSystemInfo(ref systemInfo);
            }
            else {
                GetSystemInfo(ref systemInfo);
            }
            // Intel Itanium-based or 64-bit AMD
            return ((systemInfo.wProcessorArchitecture == 9) || (systemInfo.wProcessorArchitecture == 6));
        }

        private static String RegPathOutlookOption {
            get {
                // Example: OutlookVersion 16 gives a path whose version segment is "16.0".
                return @"Software\Microsoft\Office\" + OutlookVersion + ".0\\Outlook\\Options";
            }
        }

        /// <summary>
        /// -1 means not yet known; a failed lookup leaves it at -1, so every later read retries and
        /// logs again.
        /// </summary>
        private static int m_nOutlookVersion = -1;
        public static int OutlookVersion {
            get {
                if (m_nOutlookVersion == -1) {
                    try {
                        RegistryKey rk = Registry.ClassesRoot.OpenSubKey("Outlook.Application\\CurVer");
                        if (rk == null) {
                            throw new Exception("key is not exists");
                        }
                        // The CurVer default value is a ProgID whose text after the last dot is
                        // the version, e.g. ".16" gives 16.
                        string sValue = (string)rk.GetValue(null);
                        if (string.IsNullOrEmpty(sValue)) {
                            throw new Exception("svalue is not exists");
                        }
                        int pos = sValue.LastIndexOf('.');
                        // No dot, or a dot at the end, leaves nothing to parse; non-digit text
                        // makes int.Parse throw, which the catch also logs.
                        if ((pos == -1) || (pos == (sValue.Length - 1))) {
                            throw new Exception("nvalue is not exists");
                        }
                        sValue = sValue.Substring(pos + 1);
                        m_nOutlookVersion = int.Parse(sValue);
                    }
                    catch (Exception ex) {
                        Globals.logError("OutlookSettings.GetOutlookVersion", ex);
                    }
                }
                return m_nOutlookVersion;
            }
        }


        public static String GetOutlookPath() {
            String strOutlookPath = "";
            IntPtr bufRes = IntPtr.Zero;
            uint cch = 0;
            int hRes;
            IntPtr hKey = IntPtr.Zero;
            if (Environment.OSVersion.Platform == PlatformID.Unix) { // Mono has no advapi32: its own registry is read
                object clsid = Registry.GetValue(@"HKEY_CLASSES_ROOT\Outlook.Application\CLSID", "", "");
                // If either lookup finds nothing, the bare executable name is returned.
                return Registry.GetValue(@"HKEY_CLASSES_ROOT\CLSID\" + clsid + @"\LocalServer32", "", null) as string ?? "OUTLOOK.EXE";
            }
            try {
                // Only query access is requested; a nonzero result means the key could not be
                // opened and the path stays empty.
                hRes = RegOpenKeyEx(HKEY_CLASSES_ROOT, "Outlook.Application\\CLSID", 0, (int)RegSAM.QueryValue, out hKey);
                if (hRes == 0) {
                    // One 1024-byte buffer serves both queries; cch is in/out, the buffer size
                    // going in and the byte count written coming out.
                    bufRes = Marshal.AllocHGlobal(1024);
                    cch = 1024;
                    uint buf = 0;
                    int hr = RegQueryValueEx(hKey, "", 0, ref buf, bufRes, ref cch);
                    // cch greater than 1 means more than an empty terminator was written.
                    if ((hr == 0) && (cch > 1)) {
                        // The first key is closed and cleared before hKey is reused, so finally
                        // does not close a handle twice.
                        RegCloseKey(hKey);
                        hKey = IntPtr.Zero;
                        String sSubKey = String.Format(@"CLSID\{0}\LocalServer32", Marshal.PtrToStringAnsi(bufRes));
                        // On 64-bit Windows the 64-bit view is tried first, and the 32-bit view
                        // only if that open fails.
                        if (!IsWinX64()) {
                            hRes = RegOpenKeyEx(HKEY_CLASSES_ROOT, sSubKey, 0, (int)RegSAM.QueryValue, out hKey);
                        }
                        else {
                            hRes = RegOpenKeyEx(HKEY_CLASSES_ROOT, sSubKey, 0, (int)RegSAM.QueryValue | (int)RegSAM.WOW64_64Key, out hKey);
                            if (hRes != 0) {
                                hRes = RegOpenKeyEx(HKEY_CLASSES_ROOT, sSubKey, 0, (int)RegSAM.QueryValue | (int)RegSAM.WOW64_32Key, out hKey);
                            }
                        }
                        if (hRes == 0) {
                            // cch must be reset because the first query overwrote it with that
                            // value's length.
                            cch = 1024;
                            buf = 0;
                            hr = RegQueryValueEx(hKey, "", 0, ref buf, bufRes, ref cch);
                            if ((hr == 0) && (cch > 1)) {
                                strOutlookPath = Marshal.PtrToStringAnsi(bufRes);
                                // GetFullPath throws on text it cannot treat as a path; the catch
                                // then logs, and the fallback below applies.
                                strOutlookPath = Path.GetFullPath(strOutlookPath);
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                Globals.logError("GetOutlookPath", ex);
            }
            finally {
                // Runs on every path, freeing the buffer and closing whichever key is still open.
                if (bufRes != IntPtr.Zero) {
                    Marshal.FreeHGlobal(bufRes);
                    bufRes = IntPtr.Zero;
                }
                if (hKey != IntPtr.Zero) {
                    RegCloseKey(hKey);
                    hKey = IntPtr.Zero;
                }
            }
            // Empty after any failure, so this branch never returns an empty string.
            if (string.IsNullOrEmpty(strOutlookPath)) {
                strOutlookPath = "OUTLOOK.EXE";
            }
            return strOutlookPath;
        }




        #region "Registry"

         /// <summary>
         /// Unlike Globals.RegReadDWORD, a missing key is logged here too; a missing value returns
         /// the default, and a non-DWORD value fails the cast, is logged, and returns the default.
         /// </summary>
         private static int RegReadDWORD(RegistryKey rkRoot, string path, string name, int dwDefValue) {
            try {
                RegistryKey rk = rkRoot.OpenSubKey(path);
                if (rk == null) {
                    throw new Exception("key is not exists");
                }
                return (int)rk.GetValue(name, dwDefValue);
            }
            catch (Exception ex) {
                Globals.logError("OutlookSettings.RegReadDWORD", ex);
                return dwDefValue;
            }
        }



        #endregion
    }





}
