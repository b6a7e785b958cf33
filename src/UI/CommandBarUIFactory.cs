/*
 * Builds the add-in's menus on the menu bar of Outlook's active explorer, through late-bound
 * calls. Each menu is a popup control with one button per item. CreateMenu adds the popup, and the
 * CreateMenuItem override adds buttons to that popup. Each item wrapper passes its button's Click
 * on as its own Click event.
 */
using System;
using System.Drawing;

namespace QuabeLio.UI
{
    /// <summary>
    /// Creates the add-in's menus on the menu bar of Outlook's explorer window, as command bar
    /// popups holding command bar buttons.
    /// </summary>
    public class CommandBarUIFactory : OutlookUIFactory
    {
        private readonly object _application;

        public CommandBarUIFactory(object application)
        {
            _application = application;
        }

        public override OutlookMenu CreateMenu(string id, string caption)
        {
            // The explorer that is active at the time of the call decides which menu bar receives
            // the menu.
            var menuBar = _application.InvokeMethod("ActiveExplorer").GetProperty<object>("CommandBars").GetProperty<object>("ActiveMenuBar");
            var popup = CommandBar.AddControl(menuBar.GetProperty<object>("Controls"), CommandBar.Popup);
            popup.SetProperty("Caption", caption);
            popup.SetProperty("Tag", id);
            return new CommandBarMenu(id, popup);
        }

        private class CommandBarMenu : OutlookMenu
        {
            private readonly object _popup;

            public CommandBarMenu(string id, object popup) : base(id)
            {
                _popup = popup;
            }

            protected override OutlookMenuItem CreateMenuItem(string id, string caption, Image enabledIcon, Image enabledIconMask)
            {
                var button = CommandBar.AddControl(_popup.GetProperty<object>("Controls"), CommandBar.Button);
                button.SetProperty("Caption", caption);
                button.SetProperty("Tag", id);
                // Without an icon, neither Picture nor Mask is set, so the button keeps Outlook's
                // default look; with an icon, a null mask is passed on as it is.
                if (enabledIcon != null)
                {
                    button.SetProperty("Picture", enabledIcon);
                    button.SetProperty("Mask", enabledIconMask);
                }
                return new CommandBarMenuItem(id, button);
            }
        }

        private class CommandBarMenuItem : OutlookMenuItem
        {
            private readonly object _button;

            public CommandBarMenuItem(string id, object button) : base(id)
            {
                _button = button;
                // The button argument that Outlook passes is ignored; subscribers get the item as
                // sender.
                _button.AddEventHandler("Click", new Action<object>(control => Click?.Invoke(this, EventArgs.Empty)));
            }

            public override event EventHandler Click;

            public override string Caption
            {
                get { return _button.GetProperty<string>("Caption"); }
                set { _button.SetProperty("Caption", value); }
            }

            public override bool Visible
            {
                get { return _button.GetProperty<bool>("Visible"); }
                set { _button.SetProperty("Visible", value); }
            }

            public override bool Enabled
            {
                get { return _button.GetProperty<bool>("Enabled"); }
                set { _button.SetProperty("Enabled", value); }
            }
        }
    }
}
