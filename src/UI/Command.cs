/*
 * UI commands, with None meaning no command.
 */
namespace QuabeLio.UI
{
    public enum Command
    {
        SendLogFiles, CheckForUpdate, None
    }
}
