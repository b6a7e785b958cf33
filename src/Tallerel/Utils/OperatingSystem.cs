using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Tallerel.Utils
{
    /// <summary>
    /// Facts about the operating system and the current process.
    /// </summary>
    public static class OperatingSystem
    {
        private const uint TOKEN_QUERY = 0x0008;
        private const int TokenIntegrityLevel = 25;

        /// <summary>
        /// The version Windows Vista reports (6.0); integrity levels exist from it on.
        /// </summary>
        public static readonly Version OSVersionWindowsVista = new Version(6, 0);

        public static Bitness GetOSBitness()
        {
            return Environment.Is64BitOperatingSystem ? Bitness.x64 : Bitness.x32;
        }

        public static Bitness GetProcessBitness()
        {
            return Environment.Is64BitProcess ? Bitness.x64 : Bitness.x32;
        }

        /// <summary>
        /// The mandatory integrity level of the current process's token: "Untrusted", "Low",
        /// "Medium", "MediumPlus", "High", "System" or, for another level, its RID in hex. Off
        /// Windows there is no such level and the result is "NotApplicable".
        /// </summary>
        public static string GetProcessIntegrityLevel()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return "NotApplicable";
            }

            IntPtr token;
            if (!OpenProcessToken(Process.GetCurrentProcess().Handle, TOKEN_QUERY, out token))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            var buffer = IntPtr.Zero;
            try
            {
                int length;
                GetTokenInformation(token, TokenIntegrityLevel, IntPtr.Zero, 0, out length);
                buffer = Marshal.AllocHGlobal(length);
                if (!GetTokenInformation(token, TokenIntegrityLevel, buffer, length, out length))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                // TOKEN_MANDATORY_LABEL starts with the pointer to the label's SID, S-1-16-<rid>.
                var sid = new SecurityIdentifier(Marshal.ReadIntPtr(buffer));
                var value = sid.Value;
                var rid = int.Parse(value.Substring(value.LastIndexOf('-') + 1));
                switch (rid)
                {
                    case 0x0000: return "Untrusted";
                    case 0x1000: return "Low";
                    case 0x2000: return "Medium";
                    case 0x2100: return "MediumPlus";
                    case 0x3000: return "High";
                    case 0x4000: return "System";
                    default: return "0x" + rid.ToString("X4");
                }
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(buffer);
                }
                CloseHandle(token);
            }
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr tokenHandle, int tokenInformationClass, IntPtr tokenInformation, int tokenInformationLength, out int returnLength);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
