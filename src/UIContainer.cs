/*
 * Builds Outlook popup menus lazily: LazyPopupMenu records submenus, items and their settings, and
 * creates real menu objects only when the real parent menu raises Loading. A root wraps an
 * existing real menu; on each Loading its builder runs, and its children are materialized on the
 * first Loading and after each Clear. Each materialized child subscribes to its own real submenu's
 * Loading, so deeper levels are built only when opened. Stored settings are replayed onto new real
 * objects, after which properties pass through. The abstract classes below define id-keyed
 * controls and menus, where adding an existing id returns the earlier object.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Tallerel;
using Exception = System.Exception;


namespace QuabeLio
{
    public class LazyPopupMenu : IOutlookPopupMenu, IOutlookControl
    {
        private readonly LazyPopupMenu _parent;
        private readonly string _caption;
        private string _name, _label;
        private bool? _visible, _enabled;
        private IOutlookPopupMenu _realMenu;

        /// <summary>
        /// Starts unset, so the root builds its children on its first Loading; after that only
        /// when Clear has set it true.
        /// </summary>
        private bool? _isCleared;

        /// <summary>
        /// Only a root gets a builder; child menus come from the private constructor and stay
        /// unmaterialized until their parent's real menu loads.
        /// </summary>
        public LazyPopupMenu(IOutlookPopupMenu realMenu, Action<IOutlookPopupMenu> lazyBuilder)
        {
            _lazyBuilder = lazyBuilder;
            // Runs before any stored values are set, so a root is shown and enabled.
            SetRealMenu(realMenu);
        }

        private LazyPopupMenu(string caption, LazyPopupMenu parent)
        {
            _caption = caption;
            _parent = parent;
        }
        public event EventHandler Loading = delegate { };
        private readonly List<LazyPopupMenu> _childMenus = new List<LazyPopupMenu>();
        private readonly List<LazyPopupMenuItem> _childMenuItems = new List<LazyPopupMenuItem>();

        /// <summary>
        /// Returns a lazy child; no real submenu is created here.
        /// </summary>
        public IOutlookPopupMenu AddSubMenu(string caption)
        {
            var menu = new LazyPopupMenu(caption, this);
            _childMenus.Add(menu);
            return menu;
        }

        public IOutlookPopupMenuItem AddMenuItem(string id, string caption)
        {
            var menuItem = new LazyPopupMenuItem(id, caption, this);
            _childMenuItems.Add(menuItem);
            return menuItem;
        }

        /// <summary>
        /// Marks the root for a rebuild. Example: the first Loading builds because the flag is
        /// unset, a second Loading without Clear builds nothing, and a Loading after Clear builds
        /// the newly added children.
        /// </summary>
        public void Clear()
        {
            if (IsMaterialized)
                _realMenu.Clear();
            _childMenus.Clear();
            _childMenuItems.Clear();
            _isCleared = true;
        }

        /// <summary>
        /// Before materialization the getters return stored values or defaults and the setters only
        /// store; afterwards both go to the real menu, while the stored copy is still kept.
        /// </summary>
        public string Name {
            get
            {
                if (IsMaterialized)
                    return _realMenu.Name;

                return _name ?? "";
            }
            set
            {
                if (IsMaterialized)
                    _realMenu.Name = value;
                
                _name = value;
            }
        }
        public string Label
        {
            get
            {
                if (IsMaterialized)
                    return _realMenu.Label;

                return _label ?? "";
            }
            set
            {
                if (IsMaterialized)
                    _realMenu.Label = value;

                _label = value;
            }
        }
        public bool Visible
        {
            get
            {
                if (IsMaterialized)
                    return _realMenu.Visible;

                // An unset Visible reads false here, even though SetRealMenu will show the menu
                // once it is created.
                return _visible ?? false;
            }
            set
            {
                if (IsMaterialized)
                    _realMenu.Visible = value;

                _visible = value;
            }
        }
        public bool Enabled
        {
            get
            {
                if (IsMaterialized)
                    return _realMenu.Enabled;

                return _enabled ?? false;
            }
            set
            {
                if (IsMaterialized)
                    _realMenu.Enabled = value;

                _enabled = value;
            }
        }

        /// <summary>
        /// Replays stored settings onto a newly created real menu, then subscribes to its Loading
        /// so this menu's own children are built when it opens.
        /// </summary>
        private void SetRealMenu(IOutlookPopupMenu realMenu)
        {
            _realMenu = realMenu;

            if (_enabled != null)
                realMenu.Enabled = _enabled.Value;

            if(_visible != null)
                realMenu.Visible =  _visible.Value;

            if(_label != null)
                realMenu.Label = _label;

            if (_name != null)
                realMenu.Name = _name;

            // Shown and enabled unless a value was stored for Visible or Enabled.
            if (_visible == null)
                realMenu.Visible = true;
            if (_enabled == null)
                realMenu.Enabled = true;

            realMenu.Loading += RealMenu_Loading;
        }

        /// <summary>
        /// Needs the parent's real menu; it is called only from the parent's RealMenu_Loading,
        /// where that menu exists.
        /// </summary>
        private void Materialize()
        {
            SetRealMenu(_parent._realMenu.AddSubMenu(_caption));
        }

        private void MaterializeChildren()
        {
            foreach (var menu in _childMenus)
                menu.Materialize();

            foreach (var menuItem in _childMenuItems)
                menuItem.Materialize();
        }

        /// <summary>
        /// The builder runs first, so any children it adds are materialized in this same Loading.
        /// </summary>
        private void RealMenu_Loading(object sender, EventArgs e)
        {
            if (_lazyBuilder != null)
                _lazyBuilder(this);

            if(IsRoot)
            {
                // We still need to build the menu if it's reloaded.
                if (_isCleared ?? true) MaterializeChildren();
                _isCleared = false;
            }
            else
            {
                // A non-root builds its children once: it unsubscribes before materializing, so
                // later openings of the submenu add nothing again.
                _realMenu.Loading -= RealMenu_Loading;

                MaterializeChildren();
            }
        }

        private bool IsMaterialized
        {
            get { return _realMenu != null; }
        }

        private bool IsRoot { get { return _parent == null; } }

        /// <summary>
        /// Disposes only this menu's real object; the child wrappers are not disposed here.
        /// </summary>
        public void Dispose()
        {
            if (IsMaterialized)
                _realMenu.Dispose();
        }

        /// <summary>
        /// Set only by the root constructor, so child menus skip the builder step.
        /// </summary>
        private readonly Action<IOutlookPopupMenu> _lazyBuilder;

        private class LazyPopupMenuItem : IOutlookPopupMenuItem
        {
            public string Id { get; private set; }
            public event EventHandler Click;
            private readonly LazyPopupMenu _parent;
            private readonly string _caption;
            private IOutlookPopupMenuItem _realItem;
            private bool? _enabled;

            public LazyPopupMenuItem(string id, string caption, LazyPopupMenu parent)
            {
                Id = id;
                _caption = caption;
                _parent = parent;
            }

            /// <summary>
            /// Follows the same store-then-pass-through rule as the menu's properties; an unset
            /// value reads false.
            /// </summary>
            public bool Enabled
            {
                get
                {
                    if (IsMaterialized)
                        return _realItem.Enabled;

                    return _enabled ?? false;
                }
                set
                {
                    if (IsMaterialized)
                        _realItem.Enabled = value;

                    _enabled = value;
                }
            }
            
            /// <summary>
            /// Creates the real item under the parent's real menu, applies a stored Enabled value
            /// and forwards Click.
            /// </summary>
            public void Materialize()
            {
                _realItem = _parent._realMenu.AddMenuItem(Id, _caption);
                if (_enabled != null)
                    _realItem.Enabled = _enabled.Value;
                _realItem.Click += realItem_Click;
            }

            /// <summary>
            /// Re-raises the event with this wrapper as sender, so handlers never receive the real
            /// item.
            /// </summary>
            private void realItem_Click(object sender, EventArgs e)
            {
                if (Click != null)
                    Click(this, EventArgs.Empty);
            }

            public void Dispose()
            {
                if (IsMaterialized)
                    _realItem.Dispose();
            }

            private bool IsMaterialized {
                get { return _realItem != null; }
            }
        }
    }

    public abstract class OutlookControl
    {
        public string Id { get; private set; }

        protected OutlookControl(string id)
        {
            // Ids must be non-null and non-empty because lookups in collections and menus match on
            // Id.
            if(id == null) throw new ArgumentNullException("id");
            if (id == string.Empty) throw new ArgumentException("id must be nonempty");

            this.Id = id;
        }
    }

    public abstract class OutlookControlCollection<TOutlookControl> where TOutlookControl : OutlookControl
    {
        private readonly List<TOutlookControl> _items = new List<TOutlookControl>();

        protected abstract U CreateControl<U>(string id, string caption) where U : TOutlookControl;

        /// <summary>
        /// Returns the existing control when one with this id is already of type U, so a repeat add
        /// ignores its caption; a same-id control of another type does not match, and a second
        /// control is created.
        /// </summary>
        protected U AddControl<U>(string id, string caption) where U : TOutlookControl
        {
            U item = FindControl<U>(id);

            if(item == null)
            {
                item = CreateControl<U>(id, caption);
                _items.Add(item);
            }

            return item;
        }

        protected U FindControl<U>(string id) where U : TOutlookControl
        {
            return _items.Where(item => item is U && item.Id == id).FirstOrDefault() as U;
        }
    }

    public abstract class OutlookMenu : OutlookControl
    {
        protected OutlookMenu(string id) : base(id) { }

        protected abstract OutlookMenuItem CreateMenuItem(string id, string caption, Image enabledIcon, Image enabledIconMask);

        private readonly List<OutlookMenuItem> _menuItems = new List<OutlookMenuItem>();

        /// <summary>
        /// Deduplicates by id alone: adding an existing id returns the first item unchanged,
        /// ignoring the new caption and icons.
        /// </summary>
        public OutlookMenuItem AddMenuItem(string id, string caption, Image enabledIcon, Image enabledIconMask)
        {
            OutlookMenuItem item = FindMenuItem(id);

            if(item == null)
            {
                item = CreateMenuItem(id, caption, enabledIcon, enabledIconMask);
                _menuItems.Add(item);
            }

            return item;
        }

        public OutlookMenuItem AddMenuItem(string id, string caption)
        {
            return AddMenuItem(id, caption, null, null);
        }

        /// <summary>
        /// Overloads without an id use the caption as the id, so two items with the same caption
        /// become one item.
        /// </summary>
        public OutlookMenuItem AddMenuItem(string caption, Image enabledIcon, Image enabledIconMask)
        {
            return AddMenuItem(caption, caption, enabledIcon, enabledIconMask);
        }

        public OutlookMenuItem AddMenuItem(string caption)
        {
            return AddMenuItem(caption, caption);
        }

        public OutlookMenuItem FindMenuItem(string id)
        {
            return _menuItems.Where(item => item.Id == id).FirstOrDefault();
        }
    }

    public abstract class OutlookMenuItem : OutlookControl
    {
        protected OutlookMenuItem(string id) : base(id) { }

        public abstract event EventHandler Click;

        public abstract string Caption { get; set; }

        public abstract bool Visible { get; set; }

        public abstract bool Enabled { get; set; }
    }

    public abstract class OutlookUIFactory
    {
        public abstract OutlookMenu CreateMenu(string id, string caption);
    }
}
