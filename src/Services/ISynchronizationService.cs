/*
 * A single operation that synchronizes using the given request.
 */
using QuabeLio.Descriptors;

namespace QuabeLio.Services
{
    public interface ISynchronizationService
    {
        void SynchronizeWith(SyncRequest syncRequest);
    }
}
