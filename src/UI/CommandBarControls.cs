/*
 * Wraps Outlook command bar controls, reached late-bound by member name, as the add-in's buttons
 * and popup menus. Every control is added through CommandBar.AddControl. Buttons and menu items
 * turn Outlook's Click into their own Click event. A top-level popup menu listens to its command
 * bars' OnUpdate and raises Loading, first for itself and then for each submenu it created. Each
 * wrapper keeps the delegate it registered, so that Dispose removes that same instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace QuabeLio.UI
{
    /// <summary>
    /// Outlook's command bar control types, and how the add-in adds one: temporary, at the end.
    /// </summary>
    public static class CommandBar
    {
        public const int Button = 1;
        public const int Popup = 10;

        public static object AddControl(object controls, int type)
        {
            // Type.Missing fills the id, parameter and before slots, and leaving before out is
            // what puts the control at the end; the final true is the temporary flag.
            return controls.InvokeMethod("Add", type, Type.Missing, Type.Missing, Type.Missing, true);
        }
    }

    /// <summary>
    /// A button on an inspector's command bar.
    /// </summary>
    public class CommandBarButtonControl : IOutlookButton
    {
        private const int ButtonCaption = 2;
        private const int ButtonIconAndCaption = 3;

        private readonly object _button;
        /// <summary>
        /// Kept so that Dispose can remove the very delegate instance that was added; a newly built
        /// lambda would not match it.
        /// </summary>
        private readonly Action<object> _click;

        public CommandBarButtonControl(object button, Image image, Image mask)
        {
            _button = button;
            _button.SetProperty("Picture", image);
            _button.SetProperty("Mask", mask);
            // Outlook's control argument is ignored, and subscribers get this wrapper as sender;
            // with no subscriber the click does nothing.
            _click = control => Click?.Invoke(this, EventArgs.Empty);
            _button.AddEventHandler("Click", _click);
        }

        public event EventHandler Click;

        public string Name
        {
            get { return _button.GetProperty<string>("Tag"); }
            set { _button.SetProperty("Tag", value); }
        }

        public string Label
        {
            get { return _button.GetProperty<string>("Caption"); }
            set { _button.SetProperty("Caption", value); }
        }

        public string ToolTip
        {
            get { return _button.GetProperty<string>("TooltipText"); }
            set { _button.SetProperty("TooltipText", value); }
        }

        public Image Image
        {
            get { return _button.GetProperty<Image>("Picture"); }
            set { _button.SetProperty("Picture", value); }
        }

        public bool ShowImage
        {
            // Any style other than 3 reads as false, including a style set outside this class.
            get { return _button.GetProperty<int>("Style") == ButtonIconAndCaption; }
            set { _button.SetProperty("Style", value ? ButtonIconAndCaption : ButtonCaption); }
        }

        public bool Visible
        {
            get { return _button.GetProperty<bool>("Visible"); }
            set { _button.SetProperty("Visible", value); }
        }

        public bool Enabled
        {
            get { return _button.GetProperty<bool>("Enabled"); }
            set { _button.SetProperty("Enabled", value); }
        }

        public void Dispose()
        {
            // Unhooked before Delete, so that no Click reaches a wrapper whose control is gone.
            _button.RemoveEventHandler("Click", _click);
            _button.InvokeMethod("Delete");
        }
    }

    /// <summary>
    /// A popup menu on an inspector's command bar. Outlook updates its command bars just before a
    /// popup on them opens, which is when the menu raises Loading, and then its submenus, so the
    /// whole menu can be filled then.
    /// </summary>
    public class CommandBarPopupMenu : IOutlookPopupMenu
    {
        private readonly object _popup;
        private readonly object _commandBars;
        private readonly Action _update;
        /// <summary>
        /// Submenus created through AddSubMenu; they have no OnUpdate hook of their own and are
        /// loaded only through this list.
        /// </summary>
        private readonly List<CommandBarPopupMenu> _subMenus = new List<CommandBarPopupMenu>();

        public CommandBarPopupMenu(object popup, object commandBars)
        {
            _popup = popup;
            _commandBars = commandBars;
            _update = Load;
            // Only top-level menus subscribe; _update is held so that Dispose can remove the same
            // delegate.
            _commandBars.AddEventHandler("OnUpdate", _update);
        }

        /// <summary>
        /// For submenus _commandBars stays null, which Dispose checks before it unhooks.
        /// </summary>
        private CommandBarPopupMenu(object popup)
        {
            _popup = popup;
        }

        private void Load()
        {
            Loading?.Invoke(this, EventArgs.Empty);
            // Loading runs before the snapshot, so submenus that its handlers add are loaded in
            // the same pass; ToList copies the list, so a handler that changes it during the loop
            // does not break the enumeration.
            _subMenus.ToList().ForEach(x => x.Load());
        }

        public event EventHandler Loading;

        public string Name
        {
            get { return _popup.GetProperty<string>("Tag"); }
            set { _popup.SetProperty("Tag", value); }
        }

        public string Label
        {
            get { return _popup.GetProperty<string>("Caption"); }
            set { _popup.SetProperty("Caption", value); }
        }

        public bool Visible
        {
            get { return _popup.GetProperty<bool>("Visible"); }
            set { _popup.SetProperty("Visible", value); }
        }

        public bool Enabled
        {
            get { return _popup.GetProperty<bool>("Enabled"); }
            set { _popup.SetProperty("Enabled", value); }
        }

        public IOutlookPopupMenu AddSubMenu(string caption)
        {
            // The submenu is itself a popup control inside this popup's Controls.
            var popup = CommandBar.AddControl(Controls, CommandBar.Popup);
            popup.SetProperty("Caption", caption);
            var subMenu = new CommandBarPopupMenu(popup);
            _subMenus.Add(subMenu);
            return subMenu;
        }

        public IOutlookPopupMenuItem AddMenuItem(string id, string caption)
        {
            var button = CommandBar.AddControl(Controls, CommandBar.Button);
            button.SetProperty("Caption", caption);
            button.SetProperty("Tag", id);
            return new CommandBarPopupMenuItem(button);
        }

        /// <summary>
        /// Clearing _subMenus stops removed submenus from being loaded again.
        /// </summary>
        public void Clear()
        {
            _subMenus.Clear();
            // Outlook's control collection is indexed from 1, and deleting from the last index
            // down keeps the lower indices valid: with Count 3 it deletes items 3, 2, then 1.
            for (var count = Controls.GetProperty<int>("Count"); count > 0; count--)
            {
                Controls.InvokeMethod("Item", count).InvokeMethod("Delete");
            }
        }

        public void Dispose()
        {
            if (_commandBars != null) _commandBars.RemoveEventHandler("OnUpdate", _update);
            _popup.InvokeMethod("Delete");
        }

        private object Controls
        {
            get { return _popup.GetProperty<object>("Controls"); }
        }

        private class CommandBarPopupMenuItem : IOutlookPopupMenuItem
        {
            private readonly object _button;
            private readonly Action<object> _click;

            public CommandBarPopupMenuItem(object button)
            {
                _button = button;
                _click = control => Click?.Invoke(this, EventArgs.Empty);
                _button.AddEventHandler("Click", _click);
            }

            public event EventHandler Click;

            public string Id
            {
                get { return _button.GetProperty<string>("Tag"); }
            }

            public bool Enabled
            {
                get { return _button.GetProperty<bool>("Enabled"); }
                set { _button.SetProperty("Enabled", value); }
            }

            /// <summary>
            /// Only unhooks Click; the button stays until Clear deletes it.
            /// </summary>
            public void Dispose()
            {
                _button.RemoveEventHandler("Click", _click);
            }
        }
    }
}
