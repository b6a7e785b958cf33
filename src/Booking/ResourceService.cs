/*
 * Loads the bookable resources for an appointment's current period and keeps the latest result so
 * that repeated calls for the same period skip the service. Only one period is remembered, and
 * ClearCache forces the next load to query again.
 */
using System;
using System.Collections.Generic;
using Tallerel.Interchange;
using QuabeLio.Services;

namespace QuabeLio.Booking
{
    public class ResourceService
    {
        private class CachedResources
        {
            public DateTimeRangeWithZone ValidPeriod { get; }
            public IList<ResourceDescription> Resources { get; }
    
            public CachedResources(DateTimeRangeWithZone validPeriod, IList<ResourceDescription> resources)
            {
                ValidPeriod = validPeriod;
                Resources = resources;
            }
        }

        private CachedResources _cachedResourceLookup;
        private readonly IApplicationService _service;
        private readonly OutlookAppointmentItem _appointment;

        public ResourceService(IApplicationService service, OutlookAppointmentItem appointment)
        {
            _service = service;
            _appointment = appointment;
        }

        public IList<ResourceDescription> LoadResources()
        {
            DateTimeRangeWithZone period = _appointment.CurrentAppointmentPeriod;
            // A period that differs from the cached one replaces the cache rather than adding to
            // it.
            if (_cachedResourceLookup != null && _cachedResourceLookup.ValidPeriod == period)
            {
                return _cachedResourceLookup.Resources;
            }
            
            // The owner address is sent with the period so the service can scope the lookup to the
            // appointment's owner.
            string itemOwnerAddress = _appointment.ItemOwnerAddress;
            IList<ResourceDescription> resources = _service.GetResources(period.Start, period.End, itemOwnerAddress);
            _cachedResourceLookup = new CachedResources(period, resources);
            return _cachedResourceLookup.Resources;
        }

        /// <summary>
        /// Clears the cache so that the next LoadResources call queries the service even when the
        /// period is unchanged.
        /// </summary>
        public void ClearCache()
        {
            _cachedResourceLookup = null;
        }
    }
}
