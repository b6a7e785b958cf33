/*
 * Keeps the latest AppointmentDescriptor for each AppointmentId in a private dictionary. Looking
 * up an unknown id returns null instead of throwing, and removing an unknown id does nothing.
 * Updating overwrites any entry keyed by the descriptor's own Id.
 */
using QuabeLio.Descriptors;
using System.Collections.Generic;

namespace QuabeLio.Booking
{
    public class AppointmentDescriptorCache
    {
        private readonly Dictionary<AppointmentId, AppointmentDescriptor> _descriptors = new Dictionary<AppointmentId, AppointmentDescriptor>();

        public AppointmentDescriptor FindDescriptor(AppointmentId id)
        {
            AppointmentDescriptor descriptor = null;
            if (_descriptors.ContainsKey(id))
            {
                descriptor = _descriptors[id];
            }
            return descriptor;
        }

        public void RemoveDescriptor(AppointmentId id)
        {
            if (_descriptors.ContainsKey(id))
            {
                _descriptors.Remove(id);
            }
        }

        public void UpdateDescriptor(AppointmentDescriptor descriptor)
        {
            _descriptors[descriptor.Id] = descriptor;
        }
    }
}
