/*
 * Kinds of calendar item change: changed, removed, added or copied.
 */
namespace QuabeLio.Calendar
{
    public enum EventType
    {
        ItemChanged,
        ItemRemoved,
        ItemAdded,
        ItemCopied
    }
}
