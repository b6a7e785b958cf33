namespace QuabeLio
{
    public static class ExchangeConnectionModeExtensions
    {
        /// <summary>
        /// Determines if the specified <see cref="ExchangeConnectionMode"/> is a mode 
        /// where the Outlook client works in some cached mode.
        /// </summary>
        /// <param name="connectionMode">The <see cref="ExchangeConnectionMode"/>.</param>
        public static bool IsCachedMode(this ExchangeConnectionMode connectionMode)
        {
            // Unknown is treated as neither cached nor non-cached, so every known mode that is not
            // non-cached counts as cached.
            return connectionMode != ExchangeConnectionMode.Unknown && !connectionMode.IsNonCachedMode();
        }

        /// <summary>
        /// Determines if the specified <see cref="ExchangeConnectionMode"/> is a mode 
        /// where the Outlook client doesnt cache.
        /// </summary>
        /// <param name="connectionMode">The <see cref="ExchangeConnectionMode"/>.</param>
        public static bool IsNonCachedMode(this ExchangeConnectionMode connectionMode)
        {
            return connectionMode == ExchangeConnectionMode.Online ||
                            connectionMode == ExchangeConnectionMode.Offline ||
                            connectionMode == ExchangeConnectionMode.Disconnected;
        }

        /// <summary>
        /// Determines if the specified <see cref="ExchangeConnectionMode"/> indicates 
        /// that the Exchange Server is online.
        /// </summary>
        ///  <param name="connectionMode">The <see cref="ExchangeConnectionMode"/>.</param>
        /// <remarks> A return value of true doesnt neccesarily mean the user 
        /// will be able to connect to the Server.
        /// </remarks>
        public static bool IsExchangeServerOnline(this ExchangeConnectionMode connectionMode)
        {
            // Unknown returns false, like the offline and disconnected modes. Every other mode
            // counts as online.
            switch (connectionMode)
            {
                case ExchangeConnectionMode.Offline:
                case ExchangeConnectionMode.CachedOffline:
                case ExchangeConnectionMode.Disconnected:
                case ExchangeConnectionMode.CachedDisconnected:
                    return false;
                default:
                    return connectionMode != ExchangeConnectionMode.Unknown;
            }
        }
    }
}
