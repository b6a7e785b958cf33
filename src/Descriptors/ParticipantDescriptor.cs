/*
 * Describes one meeting participant by name, addresses, company, invitation and response state,
 * and optional free/busy data. Equality compares names, company and both addresses, matching the
 * addresses without regard to case. The hash code follows the same rule, so equal participants
 * hash alike. Clone gives a shallow copy.
 */
using System;

namespace QuabeLio.Descriptors
{
    /// <summary>
    /// Contains properties of an Exchange-user.
    /// </summary>
    [Serializable]
    public class ParticipantDescriptor : IEquatable<ParticipantDescriptor>, ICloneable
    {
        public ParticipantDescriptor()
        {
            // New participants count as already invited until a caller clears the flag.
            InvitationHasBeenSent = true;
        }


        public string Firstname { get; set; }
        
        public string Lastname { get; set; }        
        
        public string SmtpAddress { get; set; }
        
        public string ExchangeAddress { get; set; }
        
        public string Company { get; set; }
        
        public bool InvitationHasBeenSent { get; set; }
        public ParticipantResponseType ResponseType { get; set; }
        
        /// <summary>
        /// Indicates if the participant is an exchange resource
        /// </summary>
        public bool? IsExchangeResource { get; set; }

        public string DisplayName
        {
            get
            {
                // Joins the parts with a space, so a missing part leaves a leading or trailing
                // space, and two missing parts give a single space.
                return string.Format("{0} {1}", Firstname, Lastname);
            }
        }            
       
        public bool HasFreeBusy
        {
            get { return this.FreeBusy != null; }
        }

        public FreeBusyDescriptor FreeBusy { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as ParticipantDescriptor);
        }

        public bool Equals(ParticipantDescriptor other)
        {
            if (ReferenceEquals(this, other))
                return true;
            if (other == null)
                return false;

            // These per-field null checks keep a null address from matching an empty one, which
            // the ?? "" comparisons below would allow on their own.
            if (Firstname == null && other.Firstname != null || Firstname != null && other.Firstname == null)
                return false;

            if (Lastname == null && other.Lastname != null || Lastname != null && other.Lastname == null)
                return false;

            if (SmtpAddress == null && other.SmtpAddress != null || SmtpAddress != null && other.SmtpAddress == null)
                return false;

            if (ExchangeAddress == null && other.ExchangeAddress != null || ExchangeAddress != null && other.ExchangeAddress == null)
                return false;

            if (Company == null && other.Company != null || Company != null && other.Company == null)
                return false;
            

            // InvitationHasBeenSent, ResponseType, IsExchangeResource and FreeBusy take no part in
            // equality or the hash.
            return (
                Firstname == other.Firstname &&
                Lastname == other.Lastname &&
                Company == other.Company &&
                ((SmtpAddress ?? "").Equals(other.SmtpAddress ?? "", StringComparison.OrdinalIgnoreCase)) &&
                ((ExchangeAddress ?? "").Equals(other.ExchangeAddress ?? "", StringComparison.OrdinalIgnoreCase))
            );
        }

        public override int GetHashCode()
        {
            // The addresses are lowercased so that ones differing only in case hash alike, since
            // Equals ignores their case.
            return
                (Firstname ?? "").GetHashCode() ^
                (Lastname ?? "").GetHashCode() ^
                (Company ?? "").GetHashCode() ^
                (SmtpAddress ?? "").ToLowerInvariant().GetHashCode() ^
                (ExchangeAddress ?? "").ToLowerInvariant().GetHashCode();           
        }

        public ParticipantDescriptor Clone()
        {
            // MemberwiseClone copies references, so the clone shares the FreeBusy object with the
            // original.
            return (ParticipantDescriptor) MemberwiseClone();
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
