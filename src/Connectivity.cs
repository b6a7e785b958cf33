/*
 * Abstract base that caches whether a connection and an authentication succeeded, computing each
 * lazily through the subclass's DoConnection and DoAuthentication. ConnectivityChanged is raised
 * only when a cached value actually changes, including the first time it is computed. Connect and
 * Authenticate clear the cache to force a new check. Network address and availability events
 * compare the count of operational network interfaces and call OnNetworkConditionChanged when it
 * differs. The static lock is shared by every instance.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using Tallerel;

namespace QuabeLio
{
    public abstract class Connectivity
    {
        /// <summary>
        /// Static, so every instance, of any subclass, uses the same lock. The lock is reentrant,
        /// so the nested property calls below do not deadlock.
        /// </summary>
        private static readonly object syncRoot = new object();
        /// <summary>
        /// Null means not yet checked; the getter then runs DoConnection.
        /// </summary>
        private bool? _isConnected;
        private bool? _isAuthenticated;
        /// <summary>
        /// Snapshot taken at construction; an unreadable count is stored as 0.
        /// </summary>
        private int _numberOfOperationalNetworkInterfaces;

        protected Connectivity()
        {
            _numberOfOperationalNetworkInterfaces = GetNumberOfOperationalNetworkInterfaces().GetValueOrDefault();
            // Subscribes to static NetworkChange events, which keep a reference to this instance.
            NetworkChange.NetworkAddressChanged += NetworkAddressChanged;
            NetworkChange.NetworkAvailabilityChanged += NetworkAvailabilityChanged;
        }

        public bool IsConnecting { get; private set; }
        public bool IsConnected
        {
            get
            {
                lock (syncRoot)
                {
                    if (_isConnected == null)
                    {
                        var result = false;
                        IsConnecting = true;
                        try
                        {
                            // If DoConnection throws, the finally block still caches false,
                            // possibly raising ConnectivityChanged, and then the exception
                            // propagates.
                            result = DoConnection();
                        }
                        finally
                        {
                            IsConnecting = false;
                            // Assigned through the setter so the first computed value, which
                            // always differs from null, raises ConnectivityChanged.
                            IsConnected = result;
                        }
                    }
                    return _isConnected.Value;
                }
            }
            protected set
            {
                lock (syncRoot)
                {
                    if (_isConnected != value)
                    {
                        _isConnected = value;
                        OnConnectivityChanged();
                    }
                }
            }
        }

        public bool IsAuthenticated
        {
            get
            {
                lock (syncRoot)
                {
                    // Reading IsConnected here may itself run DoConnection. When not connected,
                    // DoAuthentication is not called and the cached value stays as it is.
                    if (!IsConnected)
                    {
                        return false;
                    }

                    if (_isAuthenticated == null)
                    {
                        IsAuthenticated = DoAuthentication();
                    }

                    return _isAuthenticated.Value;
                }
            }
            protected set
            {
                lock (syncRoot)
                {
                    if (_isAuthenticated != value)
                    {
                        _isAuthenticated = value;
                        OnConnectivityChanged();
                    }
                }
            }
        }

        public event EventHandler ConnectivityChanged;

        public bool Connect()
        {
            lock (syncRoot)
            {
                // Both caches are cleared, because authentication depends on the connection just
                // being rechecked.
                _isConnected = null;
                _isAuthenticated = null;

                return IsConnected;
            }
        }

        public bool Authenticate()
        {
            lock (syncRoot)
            {
                _isAuthenticated = null;

                return IsAuthenticated;
            }

        }

        protected virtual void OnConnectivityChanged()
        {
            var evt = ConnectivityChanged;
            if (evt != null)
            {
                evt(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Empty hook for subclasses; it runs under the shared lock.
        /// </summary>
        protected virtual void OnNetworkConditionChanged()
        {
        }

        protected abstract bool DoAuthentication();
        protected abstract bool DoConnection();

        private void NetworkAddressChanged(object sender, EventArgs e)
        {
            lock (syncRoot)
            {
                if (HasNetworkConditionChanged())
                {
                    OnNetworkConditionChanged();
                }
            }
        }

        private void NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            lock (syncRoot)
            {
                if (HasNetworkConditionChanged())
                {
                    OnNetworkConditionChanged();
                }
            }
        }

        private bool HasNetworkConditionChanged()
        {
            lock (syncRoot)
            {
                var currentNumberOfInterfaces = GetNumberOfOperationalNetworkInterfaces();
                // Example: 2 interfaces before and 2 now gives false; 3 now gives true and stores
                // 3; a failed read gives true and stores 0.
                if (currentNumberOfInterfaces != null &&
                    _numberOfOperationalNetworkInterfaces == currentNumberOfInterfaces)
                {
                    return false;
                }

                _numberOfOperationalNetworkInterfaces = currentNumberOfInterfaces.GetValueOrDefault();
                return true;
            }
        }

        private static int? GetNumberOfOperationalNetworkInterfaces()
        {
            try
            {
                // Only interfaces whose status is Up are counted. Failures are logged and turn
                // into null.
                return NetworkInterface.GetAllNetworkInterfaces().Count(ni => ni.OperationalStatus == OperationalStatus.Up);
            }
            catch (Exception ex)
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_787, "Error obtaining network interface information", ex);
            }
            return null;
        }
    }
}
