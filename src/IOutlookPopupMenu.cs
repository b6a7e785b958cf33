/*
 * Popup menu that raises Loading and can build and clear sub-menus and items.
 */
using System;

namespace QuabeLio
{
    public interface IOutlookPopupMenu : IOutlookControl
    {
        event EventHandler Loading;
        IOutlookPopupMenu AddSubMenu(String caption);
        IOutlookPopupMenuItem AddMenuItem(String id, String caption);
        void Clear();
    }
}
