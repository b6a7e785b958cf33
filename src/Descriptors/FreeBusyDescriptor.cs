/*
 * Carries a participant's free/busy data: the encoded string, whether it was loaded, the range it
 * covers and the block size.
 */
using System;

namespace QuabeLio.Descriptors
{
    [Serializable]
    public class FreeBusyDescriptor
    {        
        /// <summary>
        /// 2880 minutes is two days, so multiplying by 14 gives 40320 minutes, or 28 days.
        /// </summary>
        private const int FOURWEEKS_IN_MINUTES = 2880*14;

        public string FreeBusyString { get; set; }
        public bool FreeBusyWasLoaded { get; set; }
        public DateTimeRangeWithZone FreeBusyRange { get; set; }
        public int MinutesBlock { get; set; }

        public static readonly int DefaultBlockSizeInMinutes = 15; //outlook default minutes block size
        public static readonly TimeSpan DefaultFreeBusyRangeDuration = TimeSpan.FromMinutes(FOURWEEKS_IN_MINUTES);
    }
}
