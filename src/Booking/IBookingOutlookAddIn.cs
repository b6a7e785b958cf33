/*
 * An add-in contract that also exposes the application settings provider.
 */
namespace QuabeLio.Booking
{
    public interface IBookingOutlookAddIn : IOutlookAddIn
    {
        IApplicationSettings ApplicationSettingsProvider { get; }
    }
}
