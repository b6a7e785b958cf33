/*
 * Stores a single network credential and returns it.
 */
using System.Net;

namespace QuabeLio.Booking
{
    public interface ICredentialsStore
    {
        void SetCredential(NetworkCredential credential);

        NetworkCredential GetCredential();
    }
}
