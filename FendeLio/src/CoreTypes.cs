using System;

namespace FendeLio
{
    /// <summary>Priority of a polling client on a shared timer: higher values run first.</summary>
    public enum EPollingServicePriority
    {
        LOWEST = 0,
        LOW = 1,
        NORMAL = 2,
        Normal = NORMAL,
    }

    /// <summary>Raised by an <see cref="ERCommonStorage"/> whose value changed.</summary>
    public delegate void ERCommonStorageModified(ERCommonStorage sender);

    /// <summary>A programming error: an API called in a way it does not support.</summary>
    public class APIUsageException : ERException
    {
        public APIUsageException(string message) : base(message) { }
    }

    /// <summary>The XML reader is not on the element that was expected.</summary>
    public class ERXmlNotFoundException : ERException
    {
        public ERXmlNotFoundException() : base("Expected XML element not found") { }
    }

    /// <summary>Stored data come from a newer major version than this one.</summary>
    public class ERVersionMismatch : ERException
    {
        public ERVersionMismatch(string message) : base(message) { }
    }
}

namespace FendeLio.Logging
{
    /// <summary>A logging subsystem could not be started.</summary>
    public class LoggingInitException : ERException
    {
        public LoggingInitException(string subsystem, Exception inner)
            : base(string.Format("Unable to initialize the {0} logging subsystem: {1}", subsystem, inner == null ? "" : inner.Message), inner) { }
    }
}

namespace FendeLio.Settings
{
    using Microsoft.Win32;

    /// <summary>A registry key that must exist is missing.</summary>
    public class InvalidRegKeyException : ERException
    {
        public InvalidRegKeyException(RegistryKey baseKey, string path)
            : base(string.Format("Registry key {0}\\{1} does not exist", baseKey == null ? "" : baseKey.Name, path)) { }
    }

    /// <summary>A registry value has another type than the setting needs.</summary>
    public class SettingTypeException : ERException
    {
        public SettingTypeException(string message) : base(message) { }
        public SettingTypeException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>No settings are stored yet.</summary>
    public class NoSettingStoreException : ERException
    {
        public NoSettingStoreException() : base("No setting store exists") { }
    }

    /// <summary>Where the settings were copied from (values of SettingStore.SettingsCopied).</summary>
    public enum SettingsCopied
    {
        No = 0,
        Yes_Server = 1,
    }
}
