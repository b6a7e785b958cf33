/*
 * Outcome of a browser interaction: success, login required or another error.
 */
namespace QuabeLio.Web
{
    public enum BrowserInteractionResult
    {
        Success,
        LoginRequired,
        OtherError
    }
}
