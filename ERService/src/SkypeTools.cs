/*
 * Locates Skype and its COM library through the registry, detects a running Skype by a named
 * mutex, and finds Skype windows by class name and title. On Windows the registry is read through
 * advapi32 calls, with IsWinX64 deciding whether the 32-bit view is forced; on Unix the managed
 * Registry class is read instead. On Windows the path getters log exceptions instead of throwing.
 * IsSkypeInstalled and IsSkype4COMInstalled build on those getters by also requiring the file to
 * exist. Each window search runs a fresh private finder over one enumeration of top-level windows.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using System.IO;
using FendeLio;
using System.Runtime.InteropServices;

namespace ERService
{
    // ReSharper disable InconsistentNaming
    #region class SkypeTools
    internal class SkypeTools
    {
        /// <summary>
        /// Predefined root handles passed straight to RegOpenKeyEx in place of RegistryKey objects.
        /// </summary>
        private static IntPtr HKEY_LOCAL_MACHINE = new IntPtr(-2147483646); // Keys = [System.IntPtr]-2147483646
        private static IntPtr HKEY_CURRENT_USER = new IntPtr(-2147483647); // Keys = [System.IntPtr]-2147483647
        private static IntPtr HKEY_CLASSES_ROOT = new IntPtr(-2147483648); // Keys = [System.IntPtr]-2147483648        

        /// <summary>
        /// Each Find builds a new instance, so its fields hold the state of a single enumeration.
        /// The result is the first window whose class matches and whose title contains skype in any
        /// case; failing that, the first window of that class; failing that, IntPtr.Zero.
        /// </summary>
        private class SkypeWindowFinder
        {
            IntPtr m_hwndSameClass;
            IntPtr m_hwndSameClassAndHasSkypeText;
            string m_sClassName;
            private StringBuilder m_sb;

            private SkypeWindowFinder(ESkypeWindow nWindow)
            {
                switch (nWindow)
                {
                    case ESkypeWindow.Login: m_sClassName = "TLoginForm"; break;
                    case ESkypeWindow.Main: m_sClassName = "tSkMainForm"; break;
                    // An unmatched enum value leaves the class name empty, so Find returns zero
                    // without enumerating.
                    default: m_sClassName = ""; break;
                }

                // One buffer serves both class names and titles; the callback enlarges it when a
                // title is longer.
                m_sb = new StringBuilder(1024);
            }

            static public IntPtr Find(SkypeTools.ESkypeWindow nWindow)
            {
                return new SkypeWindowFinder(nWindow).Find();
            }

            IntPtr Find()
            {
                if (string.IsNullOrEmpty(m_sClassName))
                    return IntPtr.Zero;

                m_hwndSameClass = IntPtr.Zero;
                m_hwndSameClassAndHasSkypeText = IntPtr.Zero;

                // EnumWindows calls the callback for each top-level window in turn and stops early
                // when it returns false.
                EnumWindows(Find_OnEnumWindow, IntPtr.Zero);

                if (m_hwndSameClassAndHasSkypeText != IntPtr.Zero)
                    return m_hwndSameClassAndHasSkypeText;
                else
                    return m_hwndSameClass;
            }
            private bool Find_OnEnumWindow(IntPtr hWnd, IntPtr lParam)
            {
                string sClassName = "";
                string sTitle = "";
                int nLength = 0;

                GetClassName(hWnd, m_sb, m_sb.Capacity);
                sClassName = m_sb.ToString();

                // Exact, case-sensitive comparison; returning true moves on to the next window.
                if (sClassName != m_sClassName)
                    return true;

                nLength = GetWindowTextLength(hWnd);
                if (nLength > 0)
                {
                    // The reported length excludes the terminating null, so one is added. A larger
                    // buffer is rounded up to a multiple of 1024: a 1500-character title gives
                    // 1501, and (1501 + 1023) / 1024 * 1024 = 2048.
                    nLength++;
                    if (nLength > m_sb.Capacity)
                        m_sb = new StringBuilder(((nLength + 1023) / 1024) * 1024);

                    GetWindowText(hWnd, m_sb, nLength);
                    sTitle = m_sb.ToString();
                    sTitle = sTitle.ToLower();

                    // Lower-casing makes Skype or SKYPE match too; the first such window ends the
                    // enumeration.
                    if (sTitle.Contains("skype"))
                    {
                        m_hwndSameClassAndHasSkypeText = hWnd;
                        return false;
                    }
                }

                // Only the first class-only match is kept, as the fallback result.
                if (m_hwndSameClass == IntPtr.Zero)
                    m_hwndSameClass = hWnd;

                return true;
            }
        }

        #region Data structures for manipulating skype window
        private enum ESkypeWindow
        {
            Main = 1,
            Login = 2
        }

        #endregion

        #region DLLImport for win registry and OS information
        [DllImport("kernel32.dll", EntryPoint = "GetNativeSystemInfo")]
        private static extern void GetNativeSystemInfo(ref SYSTEM_INFO lpSystemInfo);
        [DllImport("kernel32.dll", EntryPoint = "GetSystemInfo")]
        private static extern void GetSystemInfo(ref SYSTEM_INFO lpSystemInfo);
        [DllImport("Advapi32.dll", EntryPoint = "RegOpenKeyEx")]
        private static extern int RegOpenKeyEx(IntPtr hKey, string lpSubKey, uint ulOptions, int samDesired, out IntPtr phkResult);
        [DllImport("Advapi32.dll", EntryPoint = "RegCloseKey")]
        private static extern int RegCloseKey(IntPtr hKey);
        [DllImport("Advapi32.dll", EntryPoint = "RegQueryValueEx")]
        private static extern int RegQueryValueEx(IntPtr hKey, string lpValueName, int lpReserved, ref uint lpType, IntPtr lpData, ref uint lpcbData);
        #endregion

        #region DLLImport for window manipulation
        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(string strClassName, string strWindowName);

        protected delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);
        [DllImport("user32.dll", EntryPoint = "EnumWindows")]
        protected static extern bool EnumWindows(EnumWindowsProc enumProc, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "IsWindowVisible")]
        protected static extern bool IsWindowVisible(IntPtr hWnd);
        [DllImport("user32.dll", EntryPoint = "GetWindowTextLength", CharSet = CharSet.Unicode)]
        protected static extern int GetWindowTextLength(IntPtr hWnd);
        [DllImport("user32.dll", EntryPoint = "GetWindowText", CharSet = CharSet.Unicode)]
        protected static extern int GetWindowText(IntPtr hWnd,
           StringBuilder strText, int maxCount);
        [DllImport("user32.dll", EntryPoint = "GetClassName", CharSet = CharSet.Unicode, SetLastError = true)]
        protected static extern int GetClassName(IntPtr hWnd,
           StringBuilder lpClassName, int nMaxCount);
        #endregion

        /// <summary>
        /// Reads the SkypePath value under HKLM SOFTWARE\Skype\Phone and returns it as a full path,
        /// or an empty string when it is missing, so callers never receive null.
        /// </summary>
        static public string GetSkypePath()
        {
            string sSkypePath = null;

            IntPtr keyHandle = IntPtr.Zero;
            IntPtr pRes = IntPtr.Zero;
            UInt32 len = 0;
            int ret = 0;

            if (Environment.OSVersion.Platform == PlatformID.Unix) // Mono has no advapi32: its own registry is read
                return GetRegistryString(Registry.LocalMachine, "SOFTWARE\\Skype\\Phone", "SkypePath");

            try
            {
                // On 64-bit Windows the WOW64_32Key flag opens the 32-bit registry view, where the
                // keys of a 32-bit install are found.
                ret = RegOpenKeyEx(HKEY_LOCAL_MACHINE, "SOFTWARE\\Skype\\Phone", 0, (int)RegSAM.QueryValue | (IsWinX64() ? (int)RegSAM.WOW64_32Key : 0), out keyHandle);
                if (ret == 0)
                {
                    // len goes in as the buffer size in bytes and comes back as the bytes written;
                    // len > 1 rejects a value holding only its terminator. The data is decoded as
                    // ANSI.
                    pRes = Marshal.AllocHGlobal(1024);
                    len = 1024;
                    UInt32 type = 0;
                    ret = RegQueryValueEx(keyHandle, "SkypePath", 0, ref type, pRes, ref len);
                    if (ret == 0 && len > 1)
                    {
                        sSkypePath = Marshal.PtrToStringAnsi(pRes);
                        // If GetFullPath throws, the catch logs it, and the raw string already
                        // assigned is what gets returned.
                        sSkypePath = Path.GetFullPath(sSkypePath);
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.logError("GetSkypePath", ex);                
            }
            finally
            {
                // The finally releases the buffer and the key on every path, including exceptions.
                if (pRes != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pRes);
                    pRes = IntPtr.Zero;
                }
                if (keyHandle != IntPtr.Zero)
                {
                    RegCloseKey(keyHandle);
                    keyHandle = IntPtr.Zero;
                }
            }

            if (string.IsNullOrEmpty(sSkypePath))
                return "";
            else
                return sSkypePath;
        }
        static public bool IsSkypeInstalled()
        {
            string sSkypePath = GetSkypePath();
            // Requires both a registry entry and an existing file at that path.
            return (!string.IsNullOrEmpty(sSkypePath) && File.Exists(sSkypePath));
        }

        static public bool IsSkype4COMInstalled()
        {
            // Note: Skype's installer installs Skype4COM.dll twice: As "inproc" and "local" servers
            // Check at least one of them has its path specified in registry
            string sSkype4COMPath = GetSkype4COMPath();
            return (!string.IsNullOrEmpty(sSkype4COMPath) && File.Exists(sSkype4COMPath));
        }

        /// <summary>
        /// Resolves the Skype4COM.Application ProgID to its CLSID, then reads that CLSID's
        /// InprocServer32 default value, falling back to LocalServer32; any failed step leaves the
        /// empty string.
        /// </summary>
        static public string GetSkype4COMPath()
        {
            string sPath = "";

            IntPtr valuePtr = IntPtr.Zero;
            uint valueLen = 0;
            int result;
            IntPtr pSubKeyName = IntPtr.Zero;
            uint type = 0;
            string sClassID = "";
            string sKey = "";

            IntPtr hKey = IntPtr.Zero;

            if (Environment.OSVersion.Platform == PlatformID.Unix) // Mono has no advapi32: its own registry is read
            {
                sClassID = GetRegistryString(Registry.ClassesRoot, "Skype4COM.Application\\CLSID", "");
                sPath = GetRegistryString(Registry.ClassesRoot, "CLSID\\" + sClassID + "\\InprocServer32", "");
                return sPath != "" ? sPath : GetRegistryString(Registry.ClassesRoot, "CLSID\\" + sClassID + "\\LocalServer32", "");
            }

            try
            {
                // Only the ProgID key is opened without the WOW64 flag; the CLSID subkeys below
                // use it on 64-bit Windows.
                result = RegOpenKeyEx(HKEY_CLASSES_ROOT, "Skype4COM.Application\\CLSID", 0, (int)RegSAM.QueryValue, out hKey);
                if (result == 0) // Error code 0  =  ERROR_SUCCESS
                {
                    valuePtr = Marshal.AllocHGlobal(1024);
                    valueLen = 1024;

                    type = 0;
                    // An empty value name reads the key's default value.
                    if (RegQueryValueEx(hKey, "", 0, ref type, valuePtr, ref valueLen) == 0 && valueLen > 1)
                    {
                        // The first key is closed before hKey is reused, so the finally only has
                        // to close the last key opened.
                        RegCloseKey(hKey);
                        hKey = IntPtr.Zero;

                        sClassID = Marshal.PtrToStringAnsi(valuePtr);

                        // Skype's per-user InprocServer32
                        sKey = string.Format("CLSID\\{0}\\InprocServer32", sClassID);
                        result = RegOpenKeyEx(HKEY_CLASSES_ROOT, sKey, 0, (int)RegSAM.QueryValue | (IsWinX64() ? (int)RegSAM.WOW64_32Key : 0), out hKey);

                        if (result != 0)
                        {
                            // Skype's admin LocalServer32                            
                            sKey = string.Format("CLSID\\{0}\\LocalServer32", Marshal.PtrToStringAnsi(valuePtr));
                            result = RegOpenKeyEx(HKEY_CLASSES_ROOT, sKey, 0, (int)RegSAM.QueryValue | (IsWinX64() ? (int)RegSAM.WOW64_32Key : 0), out hKey);
                        }

                        if (result == 0)
                        {
                            // valueLen was overwritten by the first query's byte count, so it is
                            // reset to the full buffer size before the same buffer is reused.
                            valueLen = 1024;

                            type = 0;
                            if (RegQueryValueEx(hKey, "", 0, ref type, valuePtr, ref valueLen) == 0 && valueLen > 1)
                            {
                                sPath = Marshal.PtrToStringAnsi(valuePtr);
                                sPath = Path.GetFullPath(sPath);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.logError("GetSkype4COMPath", ex);                
            }
            finally
            {
                if (valuePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(valuePtr);
                    valuePtr = IntPtr.Zero;
                }

                if (hKey != IntPtr.Zero)
                {
                    RegCloseKey(hKey);
                    hKey = IntPtr.Zero;
                }
            }


            return sPath;
        }
        /// <summary>
        /// Managed lookup used on Unix: returns an empty string when the key or value is missing or
        /// the value isn't a string, and an empty sValue reads the default value.
        /// </summary>
        private static string GetRegistryString(RegistryKey root, string sKey, string sValue)
        {
            using (RegistryKey key = root.OpenSubKey(sKey))
                return (key == null ? null : key.GetValue(sValue) as string) ?? "";
        }
        static public bool IsSkypeRunning()
        {
            // A running instance is detected by whether the named mutex exists, not by looking for
            // windows.
            return MutexExists("SkypeMutex");
        }
        static public IntPtr FindSkypeLoginWindow()
        {
            // Returns IntPtr.Zero when no window of the login class is found.
            return SkypeWindowFinder.Find(ESkypeWindow.Login);
        }
        static public IntPtr FindSkypeMainWindow()
        {
            return SkypeWindowFinder.Find(ESkypeWindow.Main);
        }

        [Flags]
        private enum RegSAM
        {
            QueryValue = 0x0001,
            SetValue = 0x0002,
            CreateSubKey = 0x0004,
            EnumerateSubKeys = 0x0008,
            Notify = 0x0010,
            CreateLink = 0x0020,
            /// <summary>
            /// WOW64_32Key and WOW64_64Key select the 32-bit or 64-bit registry view on 64-bit
            /// Windows.
            /// </summary>
            WOW64_32Key = 0x0200,
            WOW64_64Key = 0x0100,
            WOW64_Res = 0x0300,
            Read = 0x00020019,
            Write = 0x00020006,
            Execute = 0x00020019,
            AllAccess = 0x000f003f
        }
        /// <summary>
        /// Managed mirror of the native SYSTEM_INFO layout; IsWinX64 reads only
        /// wProcessorArchitecture.
        /// </summary>
        private struct SYSTEM_INFO
        {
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

        private static bool MutexExists(string sName)
        {
            try
            {
                // Only Synchronize rights are requested, and the handle is closed at once, since
                // only the mutex's existence is used. Any failure other than not-found is logged
                // and also yields false.
                Mutex m = Mutex.OpenExisting(sName, System.Security.AccessControl.MutexRights.Synchronize);
                m.Close();
                return true;
            }
            catch (WaitHandleCannotBeOpenedException ex)
            {
                // No way to create mutex with existing access as far as we know
                // Therefore the exception means not existing
                // Therefore no further action should be done
            }
            catch (Exception ex)
            {
                Globals.logError("MutexExists", ex);
            }

            return false;
        }

        private static bool IsWinX64()
        {
            SYSTEM_INFO osInfo = new SYSTEM_INFO();

            osInfo = new SYSTEM_INFO();
            osInfo.wProcessorArchitecture = 0; // PROCESSOR_ARCHITECTURE_INTEL
            // GetNativeSystemInfo is used from version 5.1 on: 6.1 passes through Major > 5, 5.1
            // through the minor check, and 5.0 falls back to GetSystemInfo. The native call
            // reports the machine's real architecture even to a 32-bit process.
            if ((Environment.OSVersion.Version.Major > 5) || ((Environment.OSVersion.Version.Major == 5) && (Environment.OSVersion.Version.Minor >= 1)))
                GetNativeSystemInfo(ref osInfo);
            else
                GetSystemInfo(ref osInfo);

            // ' 6 == PROCESSOR_ARCHITECTURE_IA64, IA32 on Win64
            // ' 9 == PROCESSOR_ARCHITECTURE_AMD64 
            return (osInfo.wProcessorArchitecture == 9 || osInfo.wProcessorArchitecture == 6);
        }
    }
    #endregion
    // ReSharper restore InconsistentNaming
}
