/*
 * Shared enumerations: Exchange connection modes, recurrence and meeting state, sensitivity,
 * access rights, security zones, Office versions and small mode switches. Several of them depend
 * on explicit numeric values, so changing a value changes how stored or combined values are read.
 */
using System;
using System.Security.Cryptography;
using Tallerel;
using QuabeLio.Contexts;
using QuabeLio.Descriptors;
using QuabeLio.Runtime;
using QuabeLio.Web;

namespace QuabeLio
{
    /// <summary>
    /// Connection modes are spaced by 100 from 0 to 800, and Unknown is -1, so the values can be
    /// compared by order.
    /// </summary>
    public enum ExchangeConnectionMode
    {
        Unknown = -1,
        NoExchange = 0,
        Offline = 100,
        CachedOffline = 200,
        Disconnected = 300,
        CachedDisconnected = 400,
        CachedConnectedHeaders = 500,
        CachedConnectedDrizzle = 600,
        CachedConnectedFull =700,
        Online = 800
    }

    public enum RecurrenceState
    {
        ApptNotRecurring,
        ApptMaster,
        ApptOccurrence,
        ApptException,
        Closed
    }

    public enum MeetingStatus
    {
        NonMeeting,
        Meeting,
        /// <summary>
        /// Meeting is 1, so MeetingReceived is 1|2 = 3 and MeetingCanceled is 1|4 = 5.
        /// </summary>
        MeetingReceived = Meeting | (1 << 1),
        MeetingCanceled = Meeting | (1 << 2),
        /// <summary>
        /// This combines 1|3|5 = 7, setting all three bits.
        /// </summary>
        MeetingReceivedAndCanceled = Meeting | MeetingReceived | MeetingCanceled,
    }

    public enum Sensitivity
    {
        Normal,
        Personal,
        Private,
        Confidential
    }

    /// <summary>
    /// NONE is 0, MODIFY 1, READ 2 and DELETE 4. Each right is its own bit, so MODIFY|READ is 3.
    /// </summary>
    [Flags]
    public enum AppointmentItemAccessRights
    {
        NONE,
        MODIFY,
        READ,
        DELETE = 4
    }

    public enum InternetSecurityZone
    {
        LocalMachine = 0,
        Intranet,
        Trusted,
        Internet,
        Untrusted,
        Unknown = 5
    }

    public enum OfficeVersion
    {
        Unknown,

        /// <summary>
        /// Each release carries its major version number in metadata, and from Office2010 onward it
        /// also marks 64-bit support.
        /// </summary>
        [OfficeVersionMetadata(MajorVersionNumber = 11)]
        Office2003,

        [OfficeVersionMetadata(MajorVersionNumber = 12)]
        Office2007,

        [OfficeVersionMetadata(MajorVersionNumber = 14, Supports64Bit = true)]
        Office2010,

        [OfficeVersionMetadata(MajorVersionNumber = 15, Supports64Bit = true)]
        Office2013,

        [OfficeVersionMetadata(MajorVersionNumber = 16, Supports64Bit = true)]
        Office2016
    }

    public enum PersistentCookieHandling
    {
        Suppress,
        Reset
    }

    public enum ComObjectReleaseMode
    {
        Single, Final
    }

    public enum ParticipantResolution
    {
        ExcludeFreeBusy,
        IncludeFreeBusy
    }
    public enum RecurrenceResolution
    {
        ExcludeRecurrence,

        IncludeRecurrence
    }
    public enum RecurrenceChangeState
    {
        Created,
        Altered,
        Deleted
    }
}
