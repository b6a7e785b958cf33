/*
 * Matches participants by address alone: two are equal when both have the same non-empty SMTP
 * address or the same non-empty Exchange address, ignoring case. A single shared instance is
 * exposed, and every participant gets the same hash code.
 */
using System;
using System.Collections.Generic;

namespace QuabeLio.Descriptors
{
    public class ParticipantEmailAddressEqualityComparer : IEqualityComparer<ParticipantDescriptor>
    {
        private ParticipantEmailAddressEqualityComparer()
        {
        }

        public static readonly ParticipantEmailAddressEqualityComparer Instance = new ParticipantEmailAddressEqualityComparer();

        public bool Equals(ParticipantDescriptor x, ParticipantDescriptor y)
        {
            // A null never matches anything, not even another null.
            if (x == null || y == null)
                return false;

            // Either address is enough: the same SMTP address with different Exchange addresses
            // still matches.
            if ((!String.IsNullOrEmpty(x.SmtpAddress) && !String.IsNullOrEmpty(y.SmtpAddress) &&
                 x.SmtpAddress.Equals(y.SmtpAddress, StringComparison.OrdinalIgnoreCase)) 
                ||
                (!String.IsNullOrEmpty(x.ExchangeAddress) && !String.IsNullOrEmpty(y.ExchangeAddress) &&
                 x.ExchangeAddress.Equals(y.ExchangeAddress, StringComparison.OrdinalIgnoreCase)))
                return true;
            return false;
        }

        /// <summary>
        /// One hash for all, as two participants can match on either address, in any case; hashed
        /// collections then compare with Equals.
        /// </summary>
        public int GetHashCode(ParticipantDescriptor obj)
        {
            return 0;
        }
    }
}
