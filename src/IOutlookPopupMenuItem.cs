/*
 * Disposable menu item with an id, an enabled flag and a click event.
 */
using System;

namespace QuabeLio
{
    public interface IOutlookPopupMenuItem : IDisposable
    {
        event EventHandler Click;
        string Id { get; }
        bool Enabled { get; set; }
    }
}
