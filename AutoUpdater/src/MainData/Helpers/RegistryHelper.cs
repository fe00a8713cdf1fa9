using System;
using Microsoft.Win32;

namespace MainData.Helpers
{
    /// <summary>
    /// Reads and writes single registry values without throwing.
    /// </summary>
    public static class RegistryHelper
    {
        /// <summary>
        /// What ReadRegistry answers for a missing key or value, or a failed read.
        /// </summary>
        public const string NoEntry = "No Entry";

        public static string ReadRegistry(RegistryKey root, string subKey, string valueName)
        {
            try
            {
                using (RegistryKey key = root.OpenSubKey(subKey))
                {
                    object value = key == null ? null : key.GetValue(valueName);
                    return value == null ? NoEntry : value.ToString();
                }
            }
            catch (Exception)
            {
                return NoEntry;
            }
        }

        /// <summary>
        /// Creates the key if needed; false when the value could not be written.
        /// </summary>
        public static bool WriteRegistry(RegistryKey root, string subKey, string valueName, string value, RegistryValueKind kind)
        {
            try
            {
                using (RegistryKey key = root.CreateSubKey(subKey))
                {
                    key.SetValue(valueName, kind == RegistryValueKind.DWord ? (object)int.Parse(value) : value, kind);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
