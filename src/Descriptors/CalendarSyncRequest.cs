/*
 * Describes a calendar to synchronize: the owner's name, its appointments, and the appointment ids
 * to skip, which IsIgnored checks.
 */
namespace QuabeLio.Descriptors
{
    using System;
    using System.Linq;

    [Serializable]
    public class CalendarSyncRequest
    {
        public string OwnerDistinguisedName { get; set; }
        public AppointmentDescriptor[] Appointments { get; set; }
        public AppointmentId[] IgnoreIds { get; set; }

        public bool IsIgnored(AppointmentId id)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            // A null IgnoreIds skips nothing; each stored id is compared with Equals.
            return (IgnoreIds ?? Enumerable.Empty<AppointmentId>()).Any(x => x.Equals(id));
        }
    }
}
