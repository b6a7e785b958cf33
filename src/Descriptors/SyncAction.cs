/*
 * Serializable synchronization actions: delete, update, copy or cancel.
 */
using System;
namespace QuabeLio.Descriptors
{
    [Serializable]
    public enum SyncAction
    {
        Delete,
        Update,
        Copy,
        Cancel
    }
}
