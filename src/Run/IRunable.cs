/*
 * Internal contract for something that can be run and then shut down.
 */
namespace QuabeLio.Run
{
    internal interface IRunable
    {
        void Run();
        void ShutDown();
    }
}
