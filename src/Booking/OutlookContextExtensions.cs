/*
 * Reads the server handshake token stored in an Outlook context and derives the authentication
 * mode, add-in suspension state and server-defined configuration from it, falling back to defaults
 * when no token is stored. Each reader fetches the token through GetHandshakeToken, which looks it
 * up by a fixed key on every call; only the configuration is cached, in one static field, after
 * the first non-null read. GetEnvironmentDebugInfo assembles a plain-text report of the add-in,
 * runtime, Outlook, OS, profile, site and Internet Explorer settings, including the token as JSON.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Tallerel.Interchange;
using Tallerel.Serialization;
using Tallerel.Utils;
using QuabeLio.Contexts;
using OperatingSystem = Tallerel.Utils.OperatingSystem;

namespace QuabeLio.Booking
{
    /// <summary>
    /// Extensions methods for <see cref="IOutlookContext"/> specific to Tallerel booking.
    /// </summary>
    public static class OutlookContextExtensions
    {

        /// <summary>
        /// Static, so one cached configuration is shared by every context in the process; it is
        /// assigned only while null, so it never changes once it holds a value.
        /// </summary>
        private static ServerDefinedConfiguration _configuration;

        /// <summary>
        /// Gets the authentication mode, returned from server.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        public static AuthenticationMode GetAuthenticationMode(this IOutlookContext context)
        {
            var token = context.GetHandshakeToken();
            // A missing token means there is no handshake data, which is reported as
            // AuthenticationMode.None.
            return token == null ? AuthenticationMode.None : token.AuthenticationMode;
        }

        public static ServerDefinedConfiguration GetServerDefinedConfiguration(this IOutlookContext context)
        {
            if (_configuration == null)
            {
                // Only a non-null result is kept: before a token is stored the lookup returns
                // null, so the next call tries again, but once a value is cached a later token is
                // not read.
                _configuration = context.GetConfigurationFromContext();
            }
            // Callers never get null; without a configuration they receive a fresh default
            // instance on each call.
            return _configuration ?? new ServerDefinedConfiguration();
        }

        /// <summary>
        /// Gets the add in suspension status.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        public static AddInSuspension GetAddInSuspension(this IOutlookContext context)
        {
            var token = context.GetHandshakeToken();
            // Without a token this falls back to a default AddInSuspension instead of null.
            return (token == null) ? new AddInSuspension() : token.GetAddInSuspension();
        }

        /// <summary>
        /// Gets environment debug info for this add in.
        /// </summary>
        /// <typeparam name="T">The type of the add in.</typeparam>
        /// <param name="context">The Outlook context.</param>
        /// <returns></returns>
        public static string GetEnvironmentDebugInfo<T>(this IOutlookContext<T> context) where T : IOutlookAddIn
        {
            // Sections are separated by blank lines, and each entry is a label followed by the
            // value's ToString text.
            var resultBuilder = new StringBuilder();
            resultBuilder.AppendLine("AddIn assembly version: " + context.AddInInfo.AssemblyVersion);
            resultBuilder.AppendLine("AddIn program folder: " + context.AddInInfo.AddInProgramFolder);
            resultBuilder.AppendLine("CLR version: " + Environment.Version);
            // Reports whether the current AppDomain's default grant set is unrestricted, that is,
            // full trust.
            resultBuilder.AppendLine("Full trust: " + AppDomain.CurrentDomain.ApplicationTrust.DefaultGrantSet.PermissionSet.IsUnrestricted());

            // Process integrity levels exist only from Windows Vista on, so this line is left out
            // on older systems.
            if( Environment.OSVersion.Version >= OperatingSystem.OSVersionWindowsVista)
            {
                resultBuilder.AppendLine("Process security integrity level: " + OperatingSystem.GetProcessIntegrityLevel());
            }
           
            resultBuilder.AppendLine("Supported security protocols: " + ServicePointManager.SecurityProtocol);
            
            resultBuilder.AppendLine("Is TerminalServerSession: " + SystemInformation.TerminalServerSession);
            resultBuilder.AppendLine();


            resultBuilder.AppendLine("Outlook product name: " + context.AddInInfo.OutlookVersion.OfficeVersion.GetFriendlyName());
            resultBuilder.AppendLine("Outlook product version: " + context.AddInInfo.OutlookVersion.ProductVersion);
            resultBuilder.AppendLine("Outlook upgrade version: " + context.AddInInfo.OutlookVersion.UpgradeVersion);
            resultBuilder.AppendLine("Outlook bitness:" + OperatingSystem.GetProcessBitness());
            resultBuilder.AppendLine();

            resultBuilder.AppendLine("Outlook culture: " + context.CurrentCulture);
            resultBuilder.AppendLine("Current thread culture: " + Thread.CurrentThread.CurrentCulture);
            resultBuilder.AppendLine("Current thread UI culture: " + Thread.CurrentThread.CurrentUICulture);


            resultBuilder.AppendLine("OS name: " + OSVersionInfo.Name);
            resultBuilder.AppendLine("OS edition: " + OSVersionInfo.Edition);
            resultBuilder.AppendLine("OS service pack: " + OSVersionInfo.ServicePack);
            resultBuilder.AppendLine("OS version: " + OSVersionInfo.Version);
            resultBuilder.AppendLine("OS bitness: " + OperatingSystem.GetOSBitness());

            resultBuilder.AppendLine();

            resultBuilder.AppendLine("Exchange connection mode: " + context.ExchangeConnectionMode);
            resultBuilder.AppendLine("Is Microsoft Exchange profile: " + context.CurrentProfile.IsExchangeProfile);
            resultBuilder.AppendLine("Profile display name: " + context.CurrentProfile.DisplayName);
            resultBuilder.AppendLine("Profile distinguished name: " + context.CurrentProfile.UserDistinguishedName);
            resultBuilder.AppendLine("Profile email address: " + context.CurrentProfile.UserEmailAddress);
            resultBuilder.AppendLine("Profile NonCachedExchangeMode: " + context.CurrentProfile.NonCachedExchangeMode);


            resultBuilder.AppendLine();

            resultBuilder.AppendLine("Site url: " + ApplicationSettings.SiteUrl);            
            resultBuilder.AppendLine("AddIn User-Agent: " + context.AddInInfo.UserAgent);

            var token = context.GetHandshakeToken();
            if( token != null)
            {
                // The whole token is written as JSON, and only when one is stored.
                resultBuilder.AppendLine("Handshake token: " + Serializer.JsonSerialize(token));
            }

            resultBuilder.AppendLine();
            resultBuilder.AppendLine("IE version: " + InternetExplorer.InstalledVersion);
            resultBuilder.AppendLine("IE emulation mode: " + InternetExplorer.GetBrowserEmulationVersion());
            // Materialized once so the same feature list feeds both the summary line and the
            // unsupported-feature check below.
            var featureControls = InternetExplorer.GetFeatures().ToList();
            resultBuilder.AppendLine("IE feature controls: [" + string.Join(",", featureControls.Select(x => x.ToString()).ToArray()) + "]");

            foreach (var unsupportedFeature in UnsupportedInternetExploreFeatureControl.GetUnsupportedFeatures(featureControls))
            {
                var fc = unsupportedFeature.FeatureControl;
                // Each mismatch is written with its registry location; a feature fc with
                // RegistryKeyName K and ProcessName P gives "Unsupported IE feature control: fc
                // [K\P]".
                resultBuilder.AppendLine(string.Format("Unsupported IE feature control: {0} [{1}]", fc, fc.RegistryKeyName + @"\" + fc.ProcessName));
            }
            // Both checks use the configured site URL, the same value printed in the Site url
            // line.
            resultBuilder.AppendLine("Internet security zone: " + InternetSecurityManager.MapUrlToZone(ApplicationSettings.SiteUrl));
            resultBuilder.AppendLine("Will external site be run in IE ProtectedMode: " + InternetExplorer.IsProtectedModeUrl(ApplicationSettings.SiteUrl));
            return resultBuilder.ToString();
        }

        private static ServerDefinedConfiguration GetConfigurationFromContext(this IOutlookContext context)
        {
            var token = context.GetHandshakeToken();
            return token == null ? null : token.GetServiceDefinedConfiguration();
        }

        private static ServiceHandshakeToken GetHandshakeToken(this IOutlookContext context)
        {
            ServiceHandshakeToken token;
            // TryGet's boolean result is ignored; every caller treats a null token as no handshake
            // and picks a default.
            context.TryGet("ServiceHandshakeToken", out token);
            return token;
        }
    }
}
