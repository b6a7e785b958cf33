/*
 * Disposable base for Outlook controls: name, label, visibility and enabled state.
 */
using System;

namespace QuabeLio
{
    public interface IOutlookControl : IDisposable
    {
        string Name { get; set; }
        string Label { get; set; }
        bool Visible { get; set; }
        bool Enabled { get; set; }
    }
}
