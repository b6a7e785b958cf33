/*
 * Empty main-thread check whose calls compile only into DEBUG builds.
 */
using System.Diagnostics;

namespace QuabeLio
{
    public static class AddInDebugger
    {
        [Conditional("DEBUG")]
        public static void AssertOnMainThread()
        {
        }
    }
}
