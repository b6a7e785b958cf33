using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace QuabeLio
{
    public class InternetExplorer
    {
        private readonly Process ieProcess;

        private const string InternetExplorerRootKey = @"SOFTWARE\Microsoft\Internet Explorer";

        /// <summary>
        /// Read once, when the type is first used. If neither registry value exists, the empty
        /// string makes new Version throw, and that fails type initialization.
        /// </summary>
        public static readonly Version InstalledVersion = DetermineIEVersion();
        private static readonly Version IE8Version = new Version(8,0);

        private const Int32 INTERNET_COOKIE_HTTPONLY = 0x00002000;

        private const Int32 COOKIE_STATE_ACCEPT = 1;

        private const int S_OK = 0;

        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool InternetSetOption(int hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int InternetSetCookieEx(string lpszUrlName, string lpszCookieName, string lpszCookieData, int dwFlags, IntPtr dwReserved);

        [DllImport("ieframe.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int IEIsProtectedModeURL(string pszUrl);

        [DllImport("ieframe.dll", CharSet = CharSet.Auto, SetLastError = true, PreserveSig = false)]
        private static extern int IESetProtectedModeCookie(string lpszURL, string lpszCookieName, string pszCookieData, IntPtr dwFlags);

        private enum CookieTransfererExitCode
        {
            OK = 0,
            IncorrectNumberOfArguments = 1,
            UnknownException = 2,
            UnknownPInvokeError = 3,
            LastWin32Error = 4,
        }

        private InternetExplorer(Process ieProcess)
        {
            this.ieProcess = ieProcess;
        }

        public static bool SetInProcessCookie(Cookie cookie, bool useSSL)
        {
            // The HttpOnly flag is passed only for installed version 8.0 or later.
            var flags = InstalledVersion >= IE8Version ? INTERNET_COOKIE_HTTPONLY : 0;
        
            // InternetSetCookieEx reports success with 1, so 1 is the expected result given to
            // PInvoke.
            var success = PInvoke<int>(() => InternetSetCookieEx(CreateUrlCookiePart(cookie, useSSL), null, CreateCookieData(cookie), flags, IntPtr.Zero), 1);
            if (!success)
            {
                Tallerel.Log.Error( Tallerel.UncategorizedLogEvents.Uncategorized_788, "Was unable to set in-process Cookie: [" + cookie.Name + "]");
            }
            return success;
        }

        public static bool IsProtectedModeUrl(string url)
        {
            // Needs Vista or later and browser version 8.0 or later. Otherwise the result is
            // always false, and the native call is not made.
            if (!IsProtectedModeSupportedByPlatform())
                return false;

            try
            {
                // PInvoke returns 0 for true and 1 for false which is not OK for a BOOL, just for HRESULTS ...
                return IEIsProtectedModeURL(url) == S_OK;
            }
            catch (Exception ex)
            {
                Tallerel.Log.Error(Tallerel.UncategorizedLogEvents.Uncategorized_789, "Error P/Invoking IEIsProtectedModeURL: ", ex);
                return false;
            }
        }

        public static IEnumerable<Tallerel.Utils.InternetExplorerFeatureControl> GetFeatures()
        {
            return Tallerel.Utils.InternetExplorerFeatureControl.GetFeaturesForProcess(Process.GetCurrentProcess().MainModule.FileName);
        }

        /// <summary>
        /// Gets the browser emulation version.
        /// </summary>
        /// <remarks>See http://msdn.microsoft.com/en-us/library/ee330730.aspx</remarks>
        /// <returns>The BrowserEmulationVersion</returns>
        public static BrowserEmulationVersion GetBrowserEmulationVersion()
        {
            try
            {
                // SingleOrDefault throws if the feature is listed more than once. That case is
                // caught, and Default is returned.
                var feature =
                    GetFeatures().SingleOrDefault(x => x.Name == "FEATURE_BROWSER_EMULATION");
                int value;
                if (feature != null && int.TryParse(feature.Value, out value))
                    return (BrowserEmulationVersion)value;
            }
            catch (Exception e)
            {
                Tallerel.Log.Error(Tallerel.UncategorizedLogEvents.Uncategorized_790, "An error occurred while trying to retrieve IE emulation mode.",  e);
            }

            return BrowserEmulationVersion.Default;
        }

        /// <summary>
        /// Sets the persistent cookie handling.
        /// </summary>
        /// <remarks>
        /// //See http://support.microsoft.com/kb/837036
        /// </remarks>
        /// <param name="option">The handling option.</param>
        /// <returns><c>true</c> if the operation was successful</returns>
        public static bool SetPersistentCookieHandling(PersistentCookieHandling option)
        {
            switch (option)
            {
                case PersistentCookieHandling.Suppress:
                    // Both cases use setting code 81 with different option values. Any other enum
                    // value throws NotSupportedException.
                    return SetOption(81, 3);
                case PersistentCookieHandling.Reset:
                    return SetOption(81, 4);
            }
            throw new NotSupportedException(option + " is not a supported option");
        }

        /// <summary>
        /// Sets an option in WinINET, a core system component used by Internet Explorer to support
        /// several networking functions.
        /// </summary>
        /// <param name="settingCode">The setting code.</param>
        /// <param name="option">The option value.  If this value is <c>null</c>, no value is set.</param>
        /// <returns><c>true</c> if the value was set correctly</returns>
        private static bool SetOption(int settingCode, int? option)
        {
            var optionPtr = IntPtr.Zero;
            var optionSize = 0;
            // With a null option, a zero pointer and a zero size are passed, and nothing is
            // allocated.
            if (option.HasValue)
            {
                optionSize = 4;
                optionPtr = Marshal.AllocCoTaskMem(optionSize);
                Marshal.WriteInt32(optionPtr, option.Value);
            }

            var result = InternetSetOption(0, settingCode, optionPtr, optionSize);
            // The buffer is freed only on this path. There is no finally block, so an exception
            // from the native call would leak it.
            if (optionPtr != IntPtr.Zero)
                Marshal.FreeCoTaskMem(optionPtr);
            return result;
        }

        private static string CreateUrlCookiePart(Cookie cookie, bool useSSL)
        {
            var httpS = useSSL ? "https" : "http";
            // A domain cookie's leading dot is no part of a host name.
            return httpS + @"://" + cookie.Domain.TrimStart('.');
        }

        private static string CreateCookieData(Cookie cookie)
        {
            // See http://msdn.microsoft.com/en-us/library/aa741339.aspx for format
            var result = string.Format("{0} = {1};", cookie.Name, cookie.Value);
            // DateTime.MinValue means the cookie has no expiry, so it is treated as a session
            // cookie.
            if (cookie.Expires != DateTime.MinValue)
                result += " expires = " + GetExpiresCookieData(cookie.Expires);
            if (cookie.Secure)
                result += "; secure";
            return result;
        }

        /// <summary>
        /// Rewrites the RFC1123 date to use dashes around the month. For example, "Tue, 05 Mar 2024
        /// 10:00:00 GMT" becomes "Tue, 05-Mar-2024 10:00:00 GMT". The month name comes from the
        /// en-US culture so that it matches the "R" output. A local time is converted to GMT first.
        /// </summary>
        private static string GetExpiresCookieData(DateTime date)
        {
            date = date.ToUniversalTime();
            var monthEnglish = date.ToString("MMM", CultureInfo.GetCultureInfo("en-US"));
            return date.ToString("R", CultureInfo.GetCultureInfo("en-US")).Replace(" " + monthEnglish + " ", "-" + monthEnglish + "-");
        }

        // converts a COM HRESULT into an exception which contains a more detailed message
        private static bool PInvoke<T>(Func<T> nativeFunc, T success) where T : struct
        {
            try
            {
                var result = nativeFunc();
                // The last Win32 error is read right after the call, before other interop calls
                // can overwrite it. Any mismatch is thrown, logged below, and reported as false.
                if (!result.Equals(success))
                {
                    var innerEx = Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
                    var lastError = Marshal.GetLastWin32Error();
                    var message = string.Format("P/Invoke failed. Result: {0}. Last error: {1}", result, lastError);
                    throw new Exception(message, innerEx);
                }
                return true;
            }
            catch (Exception ex)
            {
                Tallerel.Log.Error(Tallerel.UncategorizedLogEvents.Uncategorized_793, "Error setting internet cookie: ", ex);
                return false;
            }
        }

        private static bool IsProtectedModeSupportedByPlatform()
        {
            return System.Environment.OSVersion.Version >= Tallerel.Utils.OperatingSystem.OSVersionWindowsVista && InstalledVersion >= IE8Version;
        }

        private static Version DetermineIEVersion()
        {
            string versionStr;
            if (!TryReadRegistryKeyValue(InternetExplorerRootKey, "svcVersion", out versionStr))
                TryReadRegistryKeyValue(InternetExplorerRootKey, "Version", out versionStr);

            return new Version(versionStr ?? string.Empty);
        }

        private static bool TryReadRegistryKeyValue(string keyName, string name, out string value)
        {
            value = null;
            try
            {
                using (var subKey = Registry.LocalMachine.OpenSubKey(keyName))
                {
                    if (subKey == null)
                        return false;

                    value = (string)subKey.GetValue(name);
                    
                    return value != null;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public static class InternetSecurityManager
    {
        private const string CLSID_InternetSecurityManager = "7b8a2d94-0ac9-11d1-896c-00c04fb6bfc4";
        private const string IID_IInternetSecurityManager = "79eac9ee-baf9-11ce-8c82-00aa004ba90b";
        private const int S_OK = 0;

        private static readonly IInternetSecurityManager SecurityManager;

        static InternetSecurityManager()
        {
            // Created once for the whole process. If the COM class cannot be created, every later
            // use fails with TypeInitializationException.
            SecurityManager = (IInternetSecurityManager)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid(CLSID_InternetSecurityManager)));
        }

        public static InternetSecurityZone MapUrlToZone(string url)
        {
            try
            {
                uint zone;
                var result = SecurityManager.MapUrlToZone(url, out zone, 0);
                // A non-S_OK result or any exception maps to Unknown. A zone value that has no
                // enum member is still parsed, as its number.
                if (result == S_OK)
                    return (InternetSecurityZone)Enum.Parse(typeof(InternetSecurityZone), zone.ToString());
            }
            catch (Exception) { }
            return InternetSecurityZone.Unknown;
        }

        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid(IID_IInternetSecurityManager)]
        interface IInternetSecurityManager
        {
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            int SetSecuritySite([In] IntPtr pSite);

            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            int GetSecuritySite([Out] IntPtr pSite);

            /// <summary>
            /// Maps a URL to the security zone corresponding to that URL.
            /// </summary>
            /// <param name="pwszUrl">The URL to map. This parameter must contain the URL protocol scheme-for example, "http://microsoft.com" uses HTTP. Relative path URLs are not supported, and result in the return of a security zone value of URLZONE_INVALID.</param>
            /// <param name="pdwZone">The address of a DWORD variable that receives a value from the URLZONE enumeration that identifies the specified URL's security zone.</param>
            /// <param name="dwFlags">Reserved. Must be zero.</param>
            /// <returns>The method has the following return values. Any other return value indicates that the method failed.</returns>
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            int MapUrlToZone([In, MarshalAs(UnmanagedType.LPWStr)] string pwszUrl, [MarshalAs(UnmanagedType.U4)] out UInt32 pdwZone, UInt32 dwFlags);


            /// <summary>
            /// Retrieves the unique security ID for a URL.
            /// </summary>
            /// <param name="pwszUrl">The URL for which to retrieve a security ID.</param>
            /// <param name="pbSecurityId">An array of bytes to write the security ID into. This must be a large enough to hold the size specified by pcbSecurityId.</param>
            /// <param name="pcbSecurityId">The size of the buffer passed in pbSecurityId. On return, this variable contains the size of the data written to pbSecurityId.</param>
            /// <param name="dwReserved">Reserved. This parameter must be zero.</param>
            /// <returns>The method has the following return values. Any other return value indicates that the method failed.</returns>
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            int GetSecurityId([MarshalAs(UnmanagedType.LPWStr)] string pwszUrl, [MarshalAs(UnmanagedType.LPArray)] byte[] pbSecurityId, ref uint pcbSecurityId, uint dwReserved);

            /// <summary>
            /// Asks the security manager to perform whatever security action is appropriate for the specified URL and action.
            /// </summary>
            /// <param name="pwszUrl">The URL that the action is to be taken on.</param>
            /// <param name="dwAction">The action to be performed, as defined by one of the URLACTION enumeration values.</param>
            /// <param name="pPolicy">The policy needed to perform the action. If a default policy is used, such as URLPOLICY_ALLOW, then no policy will actually be placed in this variable. Once ProcessUrlAction returns, the calling application must verify the value of this variable. If the value placed in this variable does not match one of the URLPOLICY-defined flags, then the action is not allowed.</param>
            /// <param name="cbPolicy">The size, in bytes, of pPolicy. If there is not enough room to hold the policy, then this method returns TYPE_E_BUFFERTOOSMALL and pPolicy contains the required size of the buffer.</param>
            /// <param name="pContext">A context for the policy, such as an expanded page URL string. If no context is required, this parameter can be passed as NULL.</param>
            /// <param name="cbContext">Size, in bytes, of the buffer pointed to by the pContext parameter. This is required to allow the method to verify that only a valid buffer size is accepted.</param>
            /// <param name="dwFlags">The flags that modify the operation of the Trust Manager. One of the URLACTIONF enumeration values.</param>
            /// <param name="dwReserved">Reserved. This parameter must be zero.</param>
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            int ProcessUrlAction([In, MarshalAs(UnmanagedType.LPWStr)] string pwszUrl, UInt32 dwAction, [Out] out byte pPolicy, uint cbPolicy, byte pContext, uint cbContext, UInt32 dwFlags, UInt32 dwReserved);

            /// <summary>
            /// Retrieves a pointer to a GUID that corresponds to a custom policy.
            /// </summary>
            /// <param name="pwszUrl">The URL that the custom policy is to be used on.</param>
            /// <param name="guidKey">A GUID that corresponds to a custom policy and is used as an index into the registry. See Remarks.</param>
            /// <param name="ppPolicy">The address of the first element of an array of bytes that receives policy data. If this parameter is NULL, the specified policy in guidKey is not applicable for the specified zone.</param>
            /// <param name="pcbPolicy">The size, in bytes, of ppPolicy.</param>
            /// <param name="pContext">A context for the policy, such as an expanded page URL string. If no context is required, this parameter can be passed as NULL.</param>
            /// <param name="cbContext">The size, in bytes, of pContext.</param>
            /// <param name="dwReserved">Reserved. This parameter must be zero.</param>
            /// <returns>The method has the following return values. Any other return value indicates that the method failed.</returns>
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            int QueryCustomPolicy([In, MarshalAs(UnmanagedType.LPWStr)] string pwszUrl, ref Guid guidKey, ref byte ppPolicy, ref uint pcbPolicy, ref byte pContext, uint cbContext, UInt32 dwReserved);

            /// <summary>
            /// Sets a list of URL schemes and wildcards that correspond to a specified security zone.
            /// </summary>
            /// <param name="dwZone">The numeric value of the zone, which must be one of the values from the URLZONE enumeration.</param>
            /// <param name="lpszPattern">The pattern or patterns to match URLs against. These patterns may be made up of one or more regular strings and, optionally, the special wildcard characters '*' and '?'. For more information about how pattern matching is done, see Remarks.</param>
            /// <param name="dwFlags">Flags that provide additional instructions for how to set the mapping.</param>
            /// <returns>The method has the following return values. Any other return value indicates that the method failed.</returns>
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            int SetZoneMapping(UInt32 dwZone, [In, MarshalAs(UnmanagedType.LPWStr)] string lpszPattern, UInt32 dwFlags);

            /// <summary>
            /// Retrieves an enumerator that returns the URLs mapped to a specified security zone.
            /// </summary>
            /// <param name="dwZone">The zone for which to obtain the list of URLs. This parameter can be one of the URLZONE values.</param>
            /// <param name="ppenumString">The address of a pointer variable that receives an IEnumString interface.</param>
            /// <param name="dwFlags">Reserved. This parameter must be zero.</param>
            /// <returns>The method has the following return values. Any other return value indicates that the method failed.</returns>
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            int GetZoneMappings(UInt32 dwZone, [Out] out System.Runtime.InteropServices.ComTypes.IEnumString ppenumString, UInt32 dwFlags);
        }
    }
}
