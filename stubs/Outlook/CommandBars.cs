// Stand-in for Outlook, written from the add-in's calls: the command bars (menu bar, toolbars,
// buttons and popup menus) of the explorer and of each inspector.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace OutlookStandIn
{
    /// <summary>Outlook's CommandBars of one window: its menu bar and the bars added to it.</summary>
    public class CommandBars
    {
        internal readonly object Sync = new object();
        private readonly List<CommandBar> _bars = new List<CommandBar>();

        internal CommandBars()
        {
            _bars.Add(new CommandBar(this, "Menu Bar") { Visible = true });
        }

        /// <summary>Raised when a popup of these bars opens, before its controls show: the time to fill it.</summary>
        public event Action OnUpdate;

        /// <summary>Raised after any change to a bar or control (for the window showing the bars).</summary>
        internal event Action Changed;

        /// <summary>Raised by a popup's Execute, after OnUpdate (for the window to show it).</summary>
        internal event Action<CommandBarPopup> PopupExecuted;

        public CommandBar ActiveMenuBar { get { lock (Sync) return _bars[0]; } }

        /// <summary>A new, hidden bar.</summary>
        public CommandBar Add(string name, object position = null, object menuBar = null, object temporary = null)
        {
            var bar = new CommandBar(this, name ?? "");
            lock (Sync) _bars.Add(bar);
            RaiseChanged();
            return bar;
        }

        /// <summary>The bar of that name; throws when there is none.</summary>
        public CommandBar Item(string name)
        {
            lock (Sync)
            {
                var bar = _bars.FirstOrDefault(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase));
                if (bar == null) throw new ArgumentException("No command bar named " + name);
                return bar;
            }
        }

        internal List<CommandBar> Bars
        {
            get { lock (Sync) return _bars.ToList(); }
        }

        internal void RaiseChanged() { Changed?.Invoke(); }

        internal void RaiseOnUpdate() { OnUpdate?.Invoke(); }

        internal void RaisePopupExecuted(CommandBarPopup popup) { PopupExecuted?.Invoke(popup); }
    }

    /// <summary>Outlook's CommandBar.</summary>
    public class CommandBar
    {
        private readonly CommandBars _owner;
        private bool _visible;

        internal CommandBar(CommandBars owner, string name)
        {
            _owner = owner;
            Name = name;
            Controls = new CommandBarControls(owner);
        }

        public string Name { get; private set; }

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; _owner.RaiseChanged(); }
        }

        public CommandBarControls Controls { get; private set; }
    }

    /// <summary>Outlook's CommandBarControls of a bar or popup.</summary>
    public class CommandBarControls : IEnumerable
    {
        private readonly CommandBars _owner;
        private readonly List<CommandBarControl> _controls = new List<CommandBarControl>();

        internal CommandBarControls(CommandBars owner)
        {
            _owner = owner;
        }

        public int Count { get { lock (_owner.Sync) return _controls.Count; } }

        /// <summary>1-based.</summary>
        public CommandBarControl Item(int index)
        {
            lock (_owner.Sync) return _controls[index - 1];
        }

        /// <summary>
        /// msoControlButton (1, the default) gives a CommandBarButton, msoControlPopup (10) a
        /// CommandBarPopup; before is a 1-based position. Id, parameter and temporary are not used.
        /// </summary>
        public CommandBarControl Add(object type = null, object id = null, object parameter = null, object before = null, object temporary = null)
        {
            var kind = type == null || type is System.Reflection.Missing ? 1 : Convert.ToInt32(type);
            CommandBarControl control;
            if (kind == 1) control = new CommandBarButton(_owner, this);
            else if (kind == 10) control = new CommandBarPopup(_owner, this);
            else throw new ArgumentException("Only buttons (1) and popups (10) are supported");
            lock (_owner.Sync)
            {
                var index = before is int ? Math.Max(0, Math.Min(_controls.Count, (int)before - 1)) : _controls.Count;
                _controls.Insert(index, control);
            }
            _owner.RaiseChanged();
            return control;
        }

        public IEnumerator GetEnumerator()
        {
            lock (_owner.Sync) return _controls.ToList().GetEnumerator();
        }

        internal void Remove(CommandBarControl control)
        {
            lock (_owner.Sync) _controls.Remove(control);
            _owner.RaiseChanged();
        }
    }

    /// <summary>Outlook's CommandBarControl: what buttons and popups share.</summary>
    public abstract class CommandBarControl
    {
        internal readonly CommandBars Owner;
        private readonly CommandBarControls _parent;
        private string _caption = "", _tooltipText = "", _tag = "";
        private bool _visible = true, _enabled = true;

        internal CommandBarControl(CommandBars owner, CommandBarControls parent)
        {
            Owner = owner;
            _parent = parent;
        }

        public string Caption { get { return _caption; } set { Set(ref _caption, value ?? ""); } }

        public string TooltipText { get { return _tooltipText; } set { Set(ref _tooltipText, value ?? ""); } }

        public string Tag { get { return _tag; } set { Set(ref _tag, value ?? ""); } }

        public bool Visible { get { return _visible; } set { Set(ref _visible, value); } }

        public bool Enabled { get { return _enabled; } set { Set(ref _enabled, value); } }

        public void Delete()
        {
            _parent.Remove(this);
        }

        public abstract void Execute();

        protected void Set<T>(ref T field, T value)
        {
            lock (Owner.Sync) field = value;
            Owner.RaiseChanged();
        }
    }

    /// <summary>Outlook's CommandBarButton; Execute raises Click.</summary>
    public class CommandBarButton : CommandBarControl
    {
        private int _style;
        private Image _picture, _mask;

        internal CommandBarButton(CommandBars owner, CommandBarControls parent) : base(owner, parent)
        {
        }

        public event Action<object> Click;

        /// <summary>MsoButtonStyle: 0 automatic, 1 icon, 2 caption, 3 icon and caption.</summary>
        public int Style { get { return _style; } set { Set(ref _style, value); } }

        public Image Picture { get { return _picture; } set { Set(ref _picture, value); } }

        /// <summary>White where the picture is transparent, black where it shows.</summary>
        public Image Mask { get { return _mask; } set { Set(ref _mask, value); } }

        public override void Execute()
        {
            Click?.Invoke(this);
        }
    }

    /// <summary>Outlook's CommandBarPopup; Execute opens it (OnUpdate of its bars, then it shows).</summary>
    public class CommandBarPopup : CommandBarControl
    {
        internal CommandBarPopup(CommandBars owner, CommandBarControls parent) : base(owner, parent)
        {
            Controls = new CommandBarControls(owner);
        }

        public CommandBarControls Controls { get; private set; }

        public override void Execute()
        {
            Owner.RaiseOnUpdate();
            Owner.RaisePopupExecuted(this);
        }
    }
}
