/*
 * Finds the installed Outlook by probing the local machine registry, and reports its Office
 * version, product version and bitness. DetermineOutlookVersion tries versions from newest to
 * oldest. On a 64-bit OS it first looks in the 64-bit registry view, then in the 32-bit view. The
 * first version whose InstallRoot key names a folder holding OUTLOOK.EXE is chosen. Its product
 * version is then read from the Common\ProductVersion key in the same view. If no version matches,
 * the result is Unknown with an empty Version.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Tallerel.Utils;
using OperatingSystem = Tallerel.Utils.OperatingSystem;

namespace QuabeLio
{
    public class OfficeVersionInfo
    {
        public OfficeVersion OfficeVersion { get; private set; }
        public Version ProductVersion { get; private set; }
        public Bitness Bitness { get; private set; }

        /// <summary>
        /// Private, so instances come only from DetermineOutlookVersion. Bitness starts as x32, and
        /// the 64-bit branches replace it with an object initializer that runs after this
        /// constructor.
        /// </summary>
        OfficeVersionInfo(OfficeVersion officeVersion, Version productVersion)
        {
            OfficeVersion = officeVersion;
            ProductVersion = productVersion;
            Bitness = Bitness.x32;
        }

        public static OfficeVersionInfo DetermineOutlookVersion()
        {
            #region Check the 64-bit registry view if a x64 OS
            // The 64-bit view is probed only on a 64-bit OS, and a hit there counts as a 64-bit
            // install. Probing 2016, then 2013, then 2010 means the newest install wins when
            // several are present.
            if (OperatingSystem.GetOSBitness() == Bitness.x64)
            {
                if (RegistryInstallRootExists(OfficeVersion.Office2016, RegistryView.Registry64))
                {
                    return new OfficeVersionInfo(OfficeVersion.Office2016, DetermineProductVersion(OfficeVersion.Office2016, RegistryView.Registry64))
                               {
                                   Bitness = Bitness.x64
                               };
                }
                if (RegistryInstallRootExists(OfficeVersion.Office2013, RegistryView.Registry64))
                {
                    return new OfficeVersionInfo(OfficeVersion.Office2013, DetermineProductVersion(OfficeVersion.Office2013, RegistryView.Registry64))
                               {
                                   Bitness = Bitness.x64
                               };
                }
                if (RegistryInstallRootExists(OfficeVersion.Office2010, RegistryView.Registry64))
                {
                    return new OfficeVersionInfo(OfficeVersion.Office2010, DetermineProductVersion(OfficeVersion.Office2010, RegistryView.Registry64))
                               {
                                   Bitness = Bitness.x64
                               };
                }
            }
            #endregion
            #region Check the 32-bit registry view for Office 2010 and later
            // Reached on a 32-bit OS, or when no 64-bit install was found; these results keep the
            // default x32 bitness.
            if (RegistryInstallRootExists(OfficeVersion.Office2016, RegistryView.Registry32))
            {
                return new OfficeVersionInfo(OfficeVersion.Office2016, DetermineProductVersion(OfficeVersion.Office2016, RegistryView.Registry32));
            }
            if (RegistryInstallRootExists(OfficeVersion.Office2013, RegistryView.Registry32))
            {
                return new OfficeVersionInfo(OfficeVersion.Office2013, DetermineProductVersion(OfficeVersion.Office2013, RegistryView.Registry32));
            }
            if (RegistryInstallRootExists(OfficeVersion.Office2010, RegistryView.Registry32))
            {
                return new OfficeVersionInfo(OfficeVersion.Office2010, DetermineProductVersion(OfficeVersion.Office2010, RegistryView.Registry32));
            }
            #endregion
            #region Check the 32-bit registry view for Office 2007 and earlier
            // 2007 and 2003 are probed only in the 32-bit view, so they are always reported as
            // x32.
            if (RegistryInstallRootExists(OfficeVersion.Office2007, RegistryView.Registry32))
            {
                return new OfficeVersionInfo(OfficeVersion.Office2007, DetermineProductVersion(OfficeVersion.Office2007, RegistryView.Registry32));
            }
            if (RegistryInstallRootExists(OfficeVersion.Office2003, RegistryView.Registry32))
            {
                return new OfficeVersionInfo(OfficeVersion.Office2003, DetermineProductVersion(OfficeVersion.Office2003, RegistryView.Registry32));
            }
            #endregion

            // No version matched; new Version() is 0.0.
            return new OfficeVersionInfo(OfficeVersion.Unknown, new Version());
        }

        /// <summary>
        /// True only when the key exists, its Path value is a string, and OUTLOOK.EXE exists in
        /// that folder. Exceptions raised while reading the value or building the path, such as a
        /// non-string Path, give false. Exceptions from opening the key are not caught.
        /// </summary>
        static bool RegistryInstallRootExists(OfficeVersion officeVersion, RegistryView registryView)
        {
            string registryKeyName = GetOutlookInstallRootRegistryKeyName(officeVersion);

            using (RegistryKey subKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView).OpenSubKey(registryKeyName))
            {
                if (subKey == null) return false;

                try
                {
                    string value = (string)subKey.GetValue("Path");
                    if (value == null)
                    {
                        return false;
                    }
                    return new FileInfo(Path.Combine(value, "OUTLOOK.EXE")).Exists;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Reads the LastProduct string under the version's Common\ProductVersion key; for example
        /// "15.0.4569.1506" parses to major 15. A missing key or value gives 0.0. Nothing here is
        /// caught, so a non-string value or a malformed version string throws.
        /// </summary>
        static Version DetermineProductVersion(OfficeVersion officeVersion, RegistryView registryView)
        {
            if (officeVersion == OfficeVersion.Unknown)
            {
                return new Version();
            }

            string registryKeyName = GetProductVersionRegistryKeyName(officeVersion);

            using (RegistryKey subKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView).OpenSubKey(registryKeyName))
            {
                if (subKey == null)
                {
                    return new Version();
                }

                string value = (string)subKey.GetValue("LastProduct");
                if (value == null)
                {
                    return new Version();
                }

                return new Version(value);
            }
        }

        static string GetOutlookInstallRootRegistryKeyName(OfficeVersion officeVersion)
        {
            // For example, a major version number of 16 yields a key path ending in
            // Office\16.0\Outlook\InstallRoot.
            return string.Format(@"SOFTWARE\Microsoft\Office\{0}.0\Outlook\InstallRoot", officeVersion.GetMajorVersionNumber());
        }

        static string GetProductVersionRegistryKeyName(OfficeVersion officeVersion)
        {
            // Same pattern as the install-root key, e.g. major 15 yields a path ending in
            // Office\15.0\Common\ProductVersion.
            return string.Format(@"SOFTWARE\Microsoft\Office\{0}.0\Common\ProductVersion", officeVersion.GetMajorVersionNumber());
        }
    }
}
