namespace QuabeLio.Booking
{
    /// <summary>
    /// Input that CreateScenario uses to choose a browser scenario.
    /// </summary>
    public class AppointmentScenarioContext
    {
        public AppointmentScenarioContext(bool isAttachedToTallerel)
        {
            IsAttachedToTallerel = isAttachedToTallerel;
        }

        public bool IsAttachedToTallerel { get; private set; }
        public bool IsSynthesizedTallerelMeeting { get; set; }

        /// <summary>
        /// Set this value to a non-null non-empty string to have the scenario try to book the requested rooms
        /// </summary>

        public string RoomsToBook { get; set; }
        public string Location { get; set; }



        /// <summary>
        /// Clears only the room booking request; the attachment flags are kept.
        /// </summary>
        public void Reset()
        {
            this.RoomsToBook = null;
            this.Location = null;
        }
    }
}
