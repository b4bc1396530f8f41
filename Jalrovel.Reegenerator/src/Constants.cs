namespace Jalrovel.Reegenerator
{
    using System;
    using System.IO;
    using Microsoft.Win32;

    /// <summary>
    /// Reegenerator's constants and its per-user settings, kept in the current user's registry
    /// (HKCU\Software\Jalrovel\Reegenerator).
    /// </summary>
    public static class Constants
    {
        private const string SettingsKey = @"Software\Jalrovel\Reegenerator";

        /// <summary> The folder Reegenerator is installed in: the folder of this assembly. </summary>
        public static string ReegeneratorDir
        {
            get { return Path.GetDirectoryName(typeof(Constants).Assembly.Location); }
        }

        /// <summary> The version of this assembly, which renderer libraries reference. </summary>
        public static Version CurrentVersion
        {
            get { return typeof(Constants).Assembly.GetName().Version; }
        }

        /// <summary> True until the first-run tutorial has been offered. </summary>
        public static bool IsFirstRun
        {
            get { return GetSetting("IsFirstRun", "True") == bool.TrueString; }
            set { SetSetting("IsFirstRun", value.ToString()); }
        }

        /// <summary> Whether the user takes part in the experience improvement programme. </summary>
        public static bool ParticipateExperience
        {
            get { return GetSetting("ParticipateExperience", "False") == bool.TrueString; }
            set { SetSetting("ParticipateExperience", value.ToString()); }
        }

        public static string RegistrationEmailAddress
        {
            get { return GetSetting("RegistrationEmailAddress", string.Empty); }
            set { SetSetting("RegistrationEmailAddress", value ?? string.Empty); }
        }

        public static string RegistrationSerialNumber
        {
            get { return GetSetting("RegistrationSerialNumber", string.Empty); }
            set { SetSetting("RegistrationSerialNumber", value ?? string.Empty); }
        }

        private static string GetSetting(string name, string defaultValue)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsKey))
            {
                return (key == null ? null : key.GetValue(name) as string) ?? defaultValue;
            }
        }

        private static void SetSetting(string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
            {
                key.SetValue(name, value);
            }
        }
    }
}
