/*
 * Holds a suspension flag plus reason text, which starts empty, not null.
 */
namespace QuabeLio.Booking
{
    public class AddInSuspension
    {
        public AddInSuspension()
        {
            SuspensionReason = "";
        }

        public bool IsSuspended { get; set; }
        public string SuspensionReason { get; set; }
    }
}
