/*
 * Event data naming the chosen resource and its location by id, kept as strings split from a menu
 * item id.
 */
using System;

namespace QuabeLio.Booking
{
    public class QuickBookingEventArgs : EventArgs
    {
        public QuickBookingEventArgs(string resourceId, string locationId)
        {
            ResourceId = resourceId;
            LocationId = locationId;
        }

        public string ResourceId { get; }
        public string LocationId { get; }
    }
}
