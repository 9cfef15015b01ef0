using System.Configuration;

namespace VELBELIO.Sync.Shared
{
    /// <summary>
    /// Sync settings.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Set by the caller once its sync setup is valid; uploads wait for it.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool SyncIsValid
        {
            get { return (bool)this["SyncIsValid"]; }
            set { this["SyncIsValid"] = value; }
        }
    }
}
