/*
 * Turns a server handshake token into the add-in's own settings: suspension state, per-module
 * disable checks and a typed configuration parsed from the token's loose settings dictionary.
 */
using System;
using System.Linq;
using Tallerel;
using Tallerel.Interchange;
using Tallerel.Serialization;
using QuabeLio.Modules;


namespace QuabeLio.Booking
{
    public static class ServiceHandshakeTokenExtensions
    {
        /// <summary>
        /// Gets the respective configuration flags, based on the Service Handshake Token returned from the server.
        /// </summary>
        /// <param name="handShakeToken">The server token.</param>
        /// <returns></returns>
        public static AddInSuspension GetAddInSuspension(this ServiceHandshakeToken handShakeToken)
        {
            var suspensionReason = handShakeToken.SuspendedReason ?? "";
            // A suspended token without a reason gets a fixed explanation: Suspended true with
            // SuspendedReason null yields that text, while Suspended false with null yields an
            // empty string.
            if (handShakeToken.Suspended && string.IsNullOrEmpty(suspensionReason))
            {
                suspensionReason =
                    "No reason was provided by the system administrator.";
            }

            return new AddInSuspension
            {
                IsSuspended = handShakeToken.Suspended,
                SuspensionReason = suspensionReason
            };
        }

        public static bool IsModuleDisabled<T>(this ServiceHandshakeToken handShakeToken,
            TallerelAddInModule<T> module)
            where T : IOutlookAddIn
        {
            var disabledModules = handShakeToken.DisabledModules ?? new string[0];
            // Matches the module's runtime type name, without namespace, exactly and
            // case-sensitively against the server's list; a null list disables nothing.
            return disabledModules.Contains(module.GetType().Name);
        }

        public static ServerDefinedConfiguration GetServiceDefinedConfiguration(this ServiceHandshakeToken handShakeToken)
        {
            return ParseSettings(handShakeToken.Settings);
        }

        private static ServerDefinedConfiguration ParseSettings(System.Collections.Generic.Dictionary<string, object> settings)
        {
            // Converts the untyped dictionary into the typed configuration by serializing it to
            // JSON and deserializing that text; null settings are treated as an empty dictionary.
            var json = Serializer.JsonSerialize(settings ?? new System.Collections.Generic.Dictionary<string, object>());
            try
            {
                return Serializer.JsonDeserialize<ServerDefinedConfiguration>(json);
            }
            catch (Exception e)
            {
                // Parse failures are logged and replaced by a default configuration, so callers
                // never see the exception.
                Log.Error(UncategorizedLogEvents.Uncategorized_795, "Error parsing server defined configuration: ", e);
                return new ServerDefinedConfiguration();
            }
        }
    }
}
