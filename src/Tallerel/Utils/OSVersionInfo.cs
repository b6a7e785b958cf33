using System;
using Microsoft.Win32;

namespace Tallerel.Utils
{
    /// <summary>
    /// Describes the operating system, from <see cref="Environment.OSVersion"/>.
    /// </summary>
    public static class OSVersionInfo
    {
        /// <summary>
        /// The Windows release the version number stands for ("Windows 7", "Windows 10", ...), or
        /// the platform's name off Windows.
        /// </summary>
        public static string Name
        {
            get
            {
                var os = Environment.OSVersion;
                if (os.Platform != PlatformID.Win32NT)
                {
                    return os.Platform.ToString();
                }

                var version = os.Version;
                switch (version.Major * 10 + version.Minor)
                {
                    case 50: return "Windows 2000";
                    case 51: return "Windows XP";
                    case 52: return "Windows XP x64 / Windows Server 2003";
                    case 60: return "Windows Vista / Windows Server 2008";
                    case 61: return "Windows 7 / Windows Server 2008 R2";
                    case 62: return "Windows 8 / Windows Server 2012";
                    case 63: return "Windows 8.1 / Windows Server 2012 R2";
                    case 100: return "Windows 10 or later";
                    default: return os.VersionString;
                }
            }
        }

        /// <summary>
        /// The Windows edition (e.g. "Professional", "Enterprise") as the registry records it, or
        /// "" where it records none.
        /// </summary>
        public static string Edition
        {
            get
            {
                var edition = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "EditionID", null);
                return edition == null ? "" : edition.ToString();
            }
        }

        public static string ServicePack
        {
            get { return Environment.OSVersion.ServicePack; }
        }

        public static Version Version
        {
            get { return Environment.OSVersion.Version; }
        }
    }
}
