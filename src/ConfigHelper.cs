using System;
using System.Configuration;

namespace VzClientSDKDemo.Untils
{
    /// <summary>
    /// Reads and writes appSettings of the running program's config file.
    /// </summary>
    public class ConfigHelper
    {
        // Settings are read on pool threads while another thread may write the file.
        private static readonly object FileLock = new object();

        /// <summary>
        /// Reads the file each time, so a value written by UpdateAppConfig is seen at once.
        /// </summary>
        public static string GetAppConfig(string strKey)
        {
            lock (FileLock)
            {
                KeyValueConfigurationElement element = OpenConfig().AppSettings.Settings[strKey];
                return element == null ? null : element.Value;
            }
        }

        public static void UpdateAppConfig(string newKey, string newValue)
        {
            lock (FileLock)
            {
                Configuration config = OpenConfig();
                if (config.AppSettings.Settings[newKey] != null)
                {
                    config.AppSettings.Settings[newKey].Value = newValue;
                }
                else
                {
                    config.AppSettings.Settings.Add(newKey, newValue);
                }
                config.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection("appSettings");
            }
        }

        private static Configuration OpenConfig()
        {
            ExeConfigurationFileMap map = new ExeConfigurationFileMap();
            map.ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            return ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
        }
    }
}
