/*
 * Each property reads and writes the ApplicationSettingsBase indexer under a key equal to its own
 * name, so a new property needs the same string in both places. Each value starts as an empty
 * string until the user's file holds another.
 */
using System.Configuration;

namespace WDSFResultTransmitter
{
    /// <summary>
    /// The program's settings, all user-scoped with their defaults in App.config: the WDSF login,
    /// the TPS folders and LastOpend, the competition folder that is loaded at start.
    /// </summary>
    internal sealed class ApplicationSettings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so its settings are read and written under a lock.
        /// Default hands out this one shared object, so changes made anywhere are seen everywhere
        /// and stay in memory until Save is called on it.
        /// </summary>
        private static readonly ApplicationSettings _default = (ApplicationSettings)Synchronized(new ApplicationSettings());

        public static ApplicationSettings Default
        {
            get { return _default; }
        }

        /// <summary>
        /// UserScopedSetting lets the value be written back per user; an application-scoped setting
        /// would be read-only here.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastOpend
        {
            get { return (string)this["LastOpend"]; }
            set { this["LastOpend"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string TempFolder
        {
            get { return (string)this["TempFolder"]; }
            set { this["TempFolder"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string TPSInfFilesFolder
        {
            get { return (string)this["TPSInfFilesFolder"]; }
            set { this["TPSInfFilesFolder"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string TPSCompetitionFolder
        {
            get { return (string)this["TPSCompetitionFolder"]; }
            set { this["TPSCompetitionFolder"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string User
        {
            get { return (string)this["User"]; }
            set { this["User"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Password
        {
            get { return (string)this["Password"]; }
            set { this["Password"] = value; }
        }
    }
}
