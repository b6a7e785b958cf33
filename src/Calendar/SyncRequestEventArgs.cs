namespace QuabeLio.Calendar
{
    using System;
    using QuabeLio.Descriptors;

    /// <summary>
    /// Simple class for encapsulation <see cref="SyncRequest"/>
    /// </summary>
    public class SyncRequestEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the sync request.
        /// </summary>
        /// <value>
        /// The sync request.
        /// </value>
        public SyncRequest SyncRequest { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncRequestEventArgs" /> class.
        /// </summary>
        /// <param name="syncRequest">The sync request.</param>
        public SyncRequestEventArgs(SyncRequest syncRequest)
        {
            // The request is held by reference, so both events for one sync carry the same request
            // instance.
            SyncRequest = syncRequest;
        }
    }
}
