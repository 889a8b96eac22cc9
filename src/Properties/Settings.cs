using System.Configuration;

namespace Deodexer.Properties
{
    /// <summary>
    /// User-scoped settings kept by the framework's settings provider, so the tool paths and the
    /// debug log flag outlive a restart.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string baksmaliPath
        {
            get { return (string)this["baksmaliPath"]; }
            set { this["baksmaliPath"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string smaliPath
        {
            get { return (string)this["smaliPath"]; }
            set { this["smaliPath"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool debugLog
        {
            get { return (bool)this["debugLog"]; }
            set { this["debugLog"] = value; }
        }
    }
}
