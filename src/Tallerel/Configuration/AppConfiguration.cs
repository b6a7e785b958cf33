using System.ComponentModel;
using System.Configuration;
using System.IO;

namespace Tallerel.Configuration
{
    /// <summary>
    /// Reads the add-in's settings from the appSettings of its own configuration file
    /// (&lt;assembly&gt;.dll.config beside the add-in assembly) when there is one, else from the
    /// configuration of the application domain.
    /// </summary>
    public static class AppConfiguration
    {
        /// <summary>
        /// Returns the setting converted to <typeparamref name="T"/>, or
        /// <paramref name="defaultValue"/> when the setting is absent.
        /// </summary>
        public static T GetSetting<T>(string key, T defaultValue)
        {
            string text;
            var assemblyPath = typeof(AppConfiguration).Assembly.Location;
            if (File.Exists(assemblyPath + ".config"))
            {
                var setting = ConfigurationManager.OpenExeConfiguration(assemblyPath).AppSettings.Settings[key];
                text = setting == null ? null : setting.Value;
            }
            else
            {
                text = ConfigurationManager.AppSettings[key];
            }

            if (text == null)
            {
                return defaultValue;
            }
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
        }
    }
}
