using System;
using System.Configuration;

namespace VzClientSDKDemo.Untils
{
    /// <summary>
    /// Reads and writes appSettings of the running program's config file.
    /// </summary>
    public class ConfigHelper
    {
        public static string GetAppConfig(string strKey)
        {
            return ConfigurationManager.AppSettings[strKey];
        }

        /// <summary>
        /// Writes the value into the config file and refreshes the section, so the next
        /// GetAppConfig sees it.
        /// </summary>
        public static void UpdateAppConfig(string newKey, string newValue)
        {
            ExeConfigurationFileMap map = new ExeConfigurationFileMap();
            map.ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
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
}
