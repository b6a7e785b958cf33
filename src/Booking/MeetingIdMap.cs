/*
 * Maps appointment identifiers to integer meeting ids in one dictionary, with lookup and removal
 * either by a single identifier or by every identifier sharing a global appointment id.
 */
using System;
using System.Collections.Generic;
using QuabeLio.Descriptors;

namespace QuabeLio.Booking
{
    public class MeetingIdMap
    {
        #region fields

        private readonly Dictionary<AppointmentId, int> _map = new Dictionary<AppointmentId, int>();

        #endregion

        #region properties

        public int Count
        {
            get { return _map.Keys.Count; }
        }

        #endregion

        #region methods

        public void Add(AppointmentId id, int meetingId)
        {
            // Assigns instead of calling Add, so a duplicate id overwrites its earlier meeting id
            // rather than throwing; the indexer setter also goes through here.
            _map[id] = meetingId;
        }

        public bool TryGetValue(AppointmentId id, out int meetingId)
        {
            return _map.TryGetValue(id, out meetingId);
        }

        public void Remove(AppointmentId id)
        {
            _map.Remove(id);
        }

        public void RemoveAll(string globalAppointmentId)
        {
            // Matching keys are collected first and removed in a second loop, because removing
            // from a Dictionary while enumerating its keys throws InvalidOperationException.
            var appointmentIds = new List<AppointmentId>();
            foreach (var key in _map.Keys)
            {
                if (key.GlobalAppointmentId == globalAppointmentId)
                {
                    appointmentIds.Add(key);
                }
            }

            foreach (var appointmentId in appointmentIds)
            {
                _map.Remove(appointmentId);
            }
        }

        public bool Contains(AppointmentId appointment)
        {
            return _map.ContainsKey(appointment);
        }

        public int this[AppointmentId id]
        {
            get
            {
                int meetingId;
                if (TryGetValue(id, out meetingId))
                {
                    return meetingId;
                }
                // A missing id throws instead of returning a default, so callers that expect
                // absence should use TryGetValue or Contains.
                throw new Exception("");
            }
            set
            {
                Add(id, value);
            }
        }

        #endregion
    }
}
