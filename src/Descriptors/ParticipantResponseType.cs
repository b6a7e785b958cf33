/*
 * Serializable participant response states with fixed numeric values. Unknown is 0 and the rest
 * run from 1 to 5.
 */
using System;

namespace QuabeLio.Descriptors
{
    [Serializable]
    public enum ParticipantResponseType
    {
        Unknown = 0,
        Organizer = 1,
        Tentative = 2,
        Accept = 3,
        Decline = 4,
        NoResponseReceived = 5
    }
}
