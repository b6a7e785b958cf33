using System;
using System.Collections.Generic;

namespace QuabeLio
{
    /// <summary>
    ///     Provides GUIDs that identify Outlook appointments by their <c>GlobalAppointmentID</c>.
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         New items always get a fresh GUID. For other items, each <c>GlobalAppointmentID</c> is mapped to a
    ///         GUID that is created the first time it is requested via <see cref="GetGuid(OutlookAppointmentItem)"/>
    ///         or set explicitly via <see cref="Store(OutlookAppointmentItem, Guid)"/>.
    ///     </para>
    /// </remarks>
    internal static class OutlookAppointmentIdManager
    {
        static readonly object SyncRoot = new object();
        /// <summary>
        /// Built once when the class is first used, from OutlookContext.Current. That context must
        /// exist before any ID is requested.
        /// </summary>
        static readonly IDictionary<string, string> GidToGuidMap = CreateIdMap();

        static IDictionary<string, string> CreateIdMap()
        {
            return ((OutlookContext)OutlookContext.Current).CreateIdMap();
        }

        // Returns an ID for the given item; new items always get a fresh one.
        static public Guid GetGuid(OutlookAppointmentItem item)
        {
            // New items have no stable GlobalAppointmentID yet, so their GUID is neither stored
            // nor repeated across calls.
            if (item.IsNew)
            {
                return Guid.NewGuid();
            }

            string globalAppointmentId = item.GlobalAppointmentID;

            // An ID seen for the first time gets a newly generated GUID.
            if (!GidToGuidMap.ContainsKey(globalAppointmentId))
            {
                lock (SyncRoot)
                {
                    if (!GidToGuidMap.ContainsKey(globalAppointmentId))
                    {
                        GidToGuidMap[globalAppointmentId] = Guid.NewGuid().ToString();
                    }
                }
            }

            return new Guid(GidToGuidMap[globalAppointmentId]);
        }

        /// <summary>
        /// Overwrites any GUID already mapped to this item's GlobalAppointmentID, so later GetGuid
        /// calls return this one.
        /// </summary>
        public static void Store(OutlookAppointmentItem item, Guid guid)
        {
            lock (SyncRoot)
            {
                GidToGuidMap[item.GlobalAppointmentID] = guid.ToString();
            }
        }
    }
}
