using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Tallerel.Utils
{
    /// <summary>
    /// One Internet Explorer feature control set for a process: a value named after the
    /// process's file name under <c>SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\&lt;FEATURE&gt;</c>
    /// in HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER.
    /// </summary>
    public class InternetExplorerFeatureControl
    {
        private const string FeatureControlKeyName = @"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl";

        private InternetExplorerFeatureControl(string name, string value, string processName, string registryKeyName)
        {
            Name = name;
            Value = value;
            ProcessName = processName;
            RegistryKeyName = registryKeyName;
        }

        /// <summary>
        /// The feature in upper case, e.g. FEATURE_BROWSER_EMULATION.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The value as text (a DWORD in decimal).
        /// </summary>
        public string Value { get; private set; }

        /// <summary>
        /// The registry value's name: the process's file name, e.g. OUTLOOK.EXE.
        /// </summary>
        public string ProcessName { get; private set; }

        /// <summary>
        /// The full name of the feature's key, e.g.
        /// HKEY_CURRENT_USER\SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION.
        /// </summary>
        public string RegistryKeyName { get; private set; }

        /// <summary>
        /// Reads every feature set for the process, first from HKEY_LOCAL_MACHINE, then from
        /// HKEY_CURRENT_USER; a feature set in both is listed twice.
        /// </summary>
        /// <param name="processFileName">The process's file, with or without its folder.</param>
        public static IEnumerable<InternetExplorerFeatureControl> GetFeaturesForProcess(string processFileName)
        {
            var processName = Path.GetFileName(processFileName);
            var features = new List<InternetExplorerFeatureControl>();
            foreach (var root in new[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                using (var featureControlKey = root.OpenSubKey(FeatureControlKeyName))
                {
                    if (featureControlKey == null)
                    {
                        continue;
                    }

                    foreach (var featureName in featureControlKey.GetSubKeyNames())
                    {
                        using (var featureKey = featureControlKey.OpenSubKey(featureName))
                        {
                            if (featureKey == null)
                            {
                                continue;
                            }

                            // Value names are matched case-insensitively, as Windows does.
                            foreach (var valueName in featureKey.GetValueNames())
                            {
                                if (string.Equals(valueName, processName, StringComparison.OrdinalIgnoreCase))
                                {
                                    var value = featureKey.GetValue(valueName);
                                    // Key names are case-insensitive; the name is given in
                                    // upper case, as features are spelled (FEATURE_...).
                                    features.Add(new InternetExplorerFeatureControl(featureName.ToUpperInvariant(), Convert.ToString(value), valueName, featureKey.Name));
                                }
                            }
                        }
                    }
                }
            }
            return features;
        }

        public override string ToString()
        {
            return Name + "=" + Value;
        }
    }
}
