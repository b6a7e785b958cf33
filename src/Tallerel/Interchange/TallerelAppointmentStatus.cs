namespace Tallerel.Interchange
{
    /// <summary>
    /// What the server says about an appointment, from the number it answers when asked for the
    /// appointment's meeting: a positive number is the id of the meeting the appointment is
    /// linked to, anything else an <see cref="OutlookResponseCode"/>.
    /// </summary>
    public class TallerelAppointmentStatus
    {
        public TallerelAppointmentStatus(int meetingIdOrResponseCode)
        {
            if (meetingIdOrResponseCode > 0)
            {
                MeetingId = meetingIdOrResponseCode;
                ResponseCode = OutlookResponseCode.OK;
            }
            else
            {
                ResponseCode = (OutlookResponseCode)meetingIdOrResponseCode;
            }
        }

        /// <summary>
        /// The linked meeting's id, or null when the appointment is not linked to one.
        /// </summary>
        public int? MeetingId { get; private set; }

        /// <summary>
        /// OK when linked; NotFound when not linked; DeletedOccurrence for an occurrence deleted on
        /// the server; an error code otherwise.
        /// </summary>
        public OutlookResponseCode ResponseCode { get; private set; }

        /// <summary>
        /// False when the server answered with an error (UnknownError, DuplicateMeetingError or a
        /// code it does not know) rather than with a status.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return ResponseCode == OutlookResponseCode.OK ||
                       ResponseCode == OutlookResponseCode.NotFound ||
                       ResponseCode == OutlookResponseCode.DeletedOccurrence;
            }
        }
    }
}
