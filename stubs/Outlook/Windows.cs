// Stand-in for Outlook, written from the add-in's calls: the plain windows of the program (the
// explorer with the calendar, an inspector per open item, the command bars on them).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace OutlookStandIn
{
    /// <summary>Base of the windows: runs user actions (errors go to the status line) and marshals model events to the UI thread.</summary>
    internal class StandInForm : Form
    {
        private readonly ToolStripStatusLabel _status = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };

        protected StandInForm()
        {
            var statusStrip = new StatusStrip();
            statusStrip.Items.Add(_status);
            Controls.Add(statusStrip);
        }

        /// <summary>Runs the action on the UI thread, unless the window has closed by then.</summary>
        internal void Post(Action action)
        {
            try
            {
                if (IsHandleCreated && !IsDisposed) BeginInvoke(new Action(() => { if (!IsDisposed) action(); }));
            }
            catch (InvalidOperationException)
            {
                // The window closed meanwhile.
            }
        }

        internal void Report(string text)
        {
            _status.Text = text;
        }

        internal void Run(Action action)
        {
            try
            {
                action();
                Report("");
            }
            catch (Exception error)
            {
                Report((error is TargetInvocationException && error.InnerException != null ? error.InnerException : error).Message);
            }
        }

        protected Button Button(string text, Action action)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += (s, e) => Run(action);
            return button;
        }
    }

    /// <summary>Shows the visible bars of a CommandBars on a tool strip (menu items on the explorer's menu strip).</summary>
    internal class CommandBarView
    {
        private readonly StandInForm _form;
        private readonly ToolStrip _strip;
        private readonly CommandBars _bars;
        private readonly bool _toolbar;
        private bool _pending, _executing;

        internal CommandBarView(StandInForm form, ToolStrip strip, CommandBars bars, bool toolbar)
        {
            _form = form;
            _strip = strip;
            _bars = bars;
            _toolbar = toolbar;
            Action changed = () => form.Post(Refresh);
            Action<CommandBarPopup> executed = popup => form.Post(() => Show(popup));
            bars.Changed += changed;
            bars.PopupExecuted += executed;
            form.Load += (s, e) => Refresh();
            form.FormClosed += (s, e) =>
            {
                foreach (var menu in DropDowns(strip.Items)) menu.HideDropDown();
                bars.Changed -= changed;
                bars.PopupExecuted -= executed;
            };
        }

        /// <summary>Rebuilds the strip, or only the open popups while one is open.</summary>
        private void Refresh()
        {
            var open = DropDowns(_strip.Items).Where(i => i.DropDown.Visible).ToList();
            if (open.Count > 0)
            {
                open.ForEach(Fill);
                _pending = true;
                return;
            }
            _strip.Items.Clear();
            foreach (var bar in _bars.Bars.Where(b => b.Visible))
            {
                if (_strip.Items.Count > 0 && _toolbar) _strip.Items.Add(new ToolStripSeparator());
                Add(_strip.Items, bar.Controls, _toolbar);
            }
        }

        private void Add(ToolStripItemCollection items, CommandBarControls controls, bool toolbar)
        {
            foreach (CommandBarControl control in controls)
            {
                if (!control.Visible) continue;
                ToolStripItem item;
                var popup = control as CommandBarPopup;
                if (popup != null)
                {
                    var menu = toolbar ? new ToolStripDropDownButton() : (ToolStripDropDownItem)new ToolStripMenuItem();
                    menu.Tag = popup;
                    Fill(menu);
                    menu.DropDownOpening += (s, e) =>
                    {
                        if (!_executing && menu.OwnerItem == null) _form.Run(popup.Owner.RaiseOnUpdate);
                        Fill(menu);
                    };
                    menu.DropDownClosed += (s, e) =>
                    {
                        if (!_pending) return;
                        _pending = false;
                        _form.Post(Refresh);
                    };
                    item = menu;
                }
                else
                {
                    var button = (CommandBarButton)control;
                    item = toolbar ? new ToolStripButton() : (ToolStripItem)new ToolStripMenuItem();
                    if (button.Style != 2) item.Image = Masked(button.Picture, button.Mask);
                    item.DisplayStyle = item.Image == null ? ToolStripItemDisplayStyle.Text
                        : button.Style == 1 ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.ImageAndText;
                    item.ToolTipText = button.TooltipText;
                    item.Click += (s, e) => _form.Run(button.Execute);
                }
                item.Text = control.Caption;
                item.Enabled = control.Enabled;
                items.Add(item);
            }
        }

        private void Fill(ToolStripDropDownItem menu)
        {
            menu.DropDownItems.Clear();
            Add(menu.DropDownItems, ((CommandBarPopup)menu.Tag).Controls, false);
            if (menu.DropDownItems.Count == 0) menu.DropDownItems.Add(new ToolStripMenuItem("(empty)") { Enabled = false });
        }

        private void Show(CommandBarPopup popup)
        {
            var menu = DropDowns(_strip.Items).FirstOrDefault(i => i.Tag == popup);
            if (menu == null) return;
            _executing = true;
            menu.ShowDropDown();
            _executing = false;
        }

        private static IEnumerable<ToolStripDropDownItem> DropDowns(ToolStripItemCollection items)
        {
            return items.OfType<ToolStripDropDownItem>().SelectMany(i => new[] { i }.Concat(DropDowns(i.DropDownItems)));
        }

        /// <summary>The picture, transparent where the mask is white.</summary>
        private static Image Masked(Image picture, Image mask)
        {
            if (picture == null) return null;
            var bitmap = new Bitmap(picture);
            if (mask == null) return bitmap;
            using (var scaled = new Bitmap(mask, bitmap.Size))
            {
                for (var x = 0; x < bitmap.Width; x++)
                {
                    for (var y = 0; y < bitmap.Height; y++)
                    {
                        if (scaled.GetPixel(x, y).GetBrightness() > 0.5f) bitmap.SetPixel(x, y, Color.Transparent);
                    }
                }
            }
            return bitmap;
        }
    }

    /// <summary>The explorer: the menu bar's command bars, the calendar's appointments (with the first occurrences of a series) and the user's actions on them.</summary>
    internal class ExplorerForm : StandInForm
    {
        private static readonly string[] PatternNames = { "Daily", "Weekly", "Monthly", "Monthly (nth)", "", "Yearly", "Yearly (nth)" };
        private readonly Application _application;
        private const string OccurrenceIndent = "    - ";
        private readonly ListView _list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false, LabelEdit = true };

        internal ExplorerForm(Application application)
        {
            _application = application;
            var explorer = application.ActiveExplorer();
            Text = explorer.Caption;
            Size = new Size(900, 500);
            foreach (var column in new[] { "Subject", "Start", "End", "Location", "Recurrence" })
            {
                _list.Columns.Add(column, column == "Subject" ? 280 : 140);
            }
            _list.DoubleClick += (s, e) => Run(() => Selected.Display());
            _list.AfterLabelEdit += (s, e) =>
            {
                e.CancelEdit = true;
                if (e.Label != null) Run(() => Edit(item => item.Subject = e.Label.StartsWith(OccurrenceIndent) ? e.Label.Substring(OccurrenceIndent.Length) : e.Label));
            };
            var tools = new ToolStrip();
            Tool(tools, "New", () => application.CreateItem(1).Display());
            Tool(tools, "Open", () => Selected.Display());
            Tool(tools, "Copy", () => Selected.Copy());
            Tool(tools, "Delete", () => Selected.Delete());
            Tool(tools, "Move +1h", () => Edit(item => item.Start = item.Start.AddHours(1)));
            Tool(tools, "End +30m", () => Edit(item => item.End = item.End.AddMinutes(30)));
            var menu = new MenuStrip();
            Controls.Add(tools);
            Controls.Add(menu);
            Controls.Add(_list);
            _list.BringToFront();
            MainMenuStrip = menu;
            new CommandBarView(this, menu, explorer.CommandBars, false);

            var items = application.Session.GetDefaultFolder(9).Items;
            items.ItemAdd += item => Post(RefreshList);
            items.ItemChange += item => Post(RefreshList);
            items.ItemRemove += () => Post(RefreshList);
            application.Inspectors.NewInspector += inspector => Post(() => Open((Inspector)inspector));
            application.Quitting += () => Post(Close);
            Load += (s, e) => RefreshList();
            Activated += (s, e) => Run(() => application.Inspectors.SetActive(null));
            FormClosing += (s, e) =>
            {
                // Each open item's window is closed as by its user, so its edited field is kept and Cancel keeps it open.
                foreach (var form in System.Windows.Forms.Application.OpenForms.OfType<InspectorForm>().ToList()) form.Close();
                e.Cancel = application.Inspectors.Count > 0;
                if (!e.Cancel) Run(application.Quit);
            };
        }

        private AppointmentItem Selected
        {
            get
            {
                if (_list.SelectedItems.Count == 0) throw new InvalidOperationException("Select an appointment first.");
                return (AppointmentItem)_list.SelectedItems[0].Tag;
            }
        }

        private void Tool(ToolStrip tools, string text, Action action)
        {
            tools.Items.Add(text, null, (s, e) => Run(action));
        }

        /// <summary>An in-place edit in the calendar: an item that is not open is saved at once, as in Outlook's calendar view.</summary>
        private void Edit(Action<AppointmentItem> change)
        {
            var item = Selected;
            change(item);
            if (!item.IsOpen) item.Save();
        }

        private void Open(Inspector inspector)
        {
            if (inspector.IsOpen) new InspectorForm(inspector).Show();
        }

        private void RefreshList()
        {
            var selected = _list.SelectedItems.Count > 0 ? _list.SelectedItems[0].Tag : null;
            _list.BeginUpdate();
            _list.Items.Clear();
            foreach (AppointmentItem item in _application.Session.GetDefaultFolder(9).Items)
            {
                if (!item.IsRecurring)
                {
                    Row(item, item.Subject, "", selected);
                    continue;
                }
                var pattern = item.GetRecurrencePattern();
                Row(item, item.Subject, PatternNames[pattern.RecurrenceType], selected);
                // Unlike Outlook's calendar, which shows a series' occurrences for the dates in
                // view, only the first ten occurrences or exceptions that are not deleted are
                // listed under each series here.
                foreach (var occurrence in pattern.FirstOccurrences(10))
                {
                    Row(occurrence, OccurrenceIndent + occurrence.Subject, occurrence.RecurrenceState == 3 ? "exception" : "occurrence", selected);
                }
            }
            _list.EndUpdate();
        }

        private void Row(AppointmentItem item, string subject, string recurrence, object selected)
        {
            var cells = new[] { subject, item.Start.ToString("yyyy-MM-dd HH:mm"), item.End.ToString("yyyy-MM-dd HH:mm"), item.Location, recurrence };
            _list.Items.Add(new ListViewItem(cells) { Tag = item, Selected = item == selected });
        }
    }

    /// <summary>The inspector of one item: its command bars as a tool strip, its fields, recipients, a simple recurrence, and Save, Send, Close.</summary>
    internal class InspectorForm : StandInForm
    {
        private readonly Inspector _inspector;
        private readonly AppointmentItem _item;
        private readonly TextBox _subject = new TextBox { Width = 400 }, _location = new TextBox { Width = 400 };
        private readonly TextBox _attendee = new TextBox { Width = 160 }, _resource = new TextBox { Width = 160 };
        private readonly DateTimePicker _start = Picker("yyyy-MM-dd HH:mm"), _end = Picker("yyyy-MM-dd HH:mm"), _until = Picker("yyyy-MM-dd");
        private readonly CheckBox _private = new CheckBox { Text = "Private", AutoSize = true };
        private readonly ListBox _attendees = new ListBox { Width = 240, Height = 60, DisplayMember = "Name" };
        private readonly ListBox _resources = new ListBox { Width = 240, Height = 60, DisplayMember = "Name" };
        private readonly ComboBox _recurrence = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 90 };
        private readonly ComboBox _ending = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 100 };
        private readonly NumericUpDown _count = new NumericUpDown { Minimum = 1, Maximum = 999, Width = 60 };
        private bool _closing, _refreshing;

        internal InspectorForm(Inspector inspector)
        {
            _inspector = inspector;
            _item = inspector.CurrentItem;
            Size = new Size(760, 560);
            var fields = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2, Padding = new Padding(6) };
            Row(fields, "Subject", _subject);
            Row(fields, "Location", _location);
            Row(fields, "Start", _start);
            Row(fields, "End", _end);
            Row(fields, "", _private);
            Row(fields, "Attendees", Flow(_attendees, _attendee, Button("Add", () => AddRecipient(_attendee, 1)), Button("Remove", () => RemoveRecipient(_attendees))));
            Row(fields, "Resources", Flow(_resources, _resource, Button("Add", () => AddRecipient(_resource, 3)), Button("Remove", () => RemoveRecipient(_resources))));
            // Unlike Outlook's recurrence dialog, which also offers monthly and yearly patterns,
            // only daily and weekly can be chosen here, and a series of any other type shows no
            // choice in this box.
            _recurrence.Items.AddRange(new object[] { "None", "Daily", "Weekly" });
            _ending.Items.AddRange(new object[] { "No end date", "End after", "End by" });
            _ending.SelectedIndex = 1;
            Row(fields, "Recurrence", Flow(_recurrence, _ending, _count, _until, Button("Apply", ApplyRecurrence)));
            var buttons = Flow(Button("Save", () => { Commit(); _item.Save(); }), Button("Send", () => { Commit(); _item.Send(); }),
                Button("Cancel meeting", () => { _item.MeetingStatus = 5; _item.Send(); }), Button("Close", () => { Commit(); _inspector.Close(2); }));
            buttons.Dock = DockStyle.Bottom;
            var bars = new ToolStrip();
            Controls.Add(buttons);
            Controls.Add(bars);
            Controls.Add(fields);
            fields.BringToFront();
            new CommandBarView(this, bars, inspector.CommandBars, true);

            foreach (var field in new Control[] { _subject, _location, _start, _end })
            {
                field.Validated += (s, e) =>
                {
                    // Closing the window validates its fields again, after the item has closed.
                    if (!_closing) Run(Commit);
                };
            }
            _private.Click += (s, e) => Run(() => _item.Sensitivity = _private.Checked ? 2 : 0);
            Action<string> changed = name =>
            {
                if (_refreshing) return;
                _refreshing = true;
                Post(RefreshFields);
            };
            Action closed = () =>
            {
                _closing = true;
                Post(Close);
            };
            Action activated = () => Post(Activate);
            _item.PropertyChange += changed;
            ((InspectorEvents)inspector).Close += closed;
            ((InspectorEvents)inspector).Activate += activated;
            Load += (s, e) => RefreshFields();
            Activated += (s, e) => Run(_inspector.Activate);
            FormClosing += (s, e) =>
            {
                if (_closing) return;
                _closing = true;
                Run(() =>
                {
                    Commit();
                    _inspector.Close(2);
                });
                e.Cancel = _inspector.IsOpen;
                _closing = !e.Cancel;
            };
            FormClosed += (s, e) =>
            {
                _item.PropertyChange -= changed;
                ((InspectorEvents)inspector).Close -= closed;
                ((InspectorEvents)inspector).Activate -= activated;
            };
        }

        private static DateTimePicker Picker(string format)
        {
            return new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = format, Width = 150 };
        }

        private static Label Caption(string text)
        {
            return new Label { Text = text, AutoSize = true, Anchor = AnchorStyles.Left };
        }

        private static void Row(TableLayoutPanel table, string label, Control control)
        {
            table.Controls.Add(Caption(label));
            table.Controls.Add(control);
        }

        private static FlowLayoutPanel Flow(params Control[] controls)
        {
            var flow = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
            flow.Controls.AddRange(controls);
            return flow;
        }

        /// <summary>Hands the edited fields to the item (a field left unchanged raises nothing).</summary>
        private void Commit()
        {
            _item.Subject = _subject.Text;
            _item.Location = _location.Text;
            if (_start.Value != _item.Start)
            {
                _item.Start = _start.Value;
                _end.Value = _item.End;
            }
            _item.End = _end.Value;
        }

        private void RefreshFields()
        {
            _refreshing = false;
            Text = _inspector.Caption;
            if (!_subject.Focused) _subject.Text = _item.Subject;
            if (!_location.Focused) _location.Text = _item.Location;
            if (!_start.Focused) _start.Value = _item.Start;
            if (!_end.Focused) _end.Value = _item.End;
            _private.Checked = _item.Sensitivity != 0;
            var recipients = _item.Recipients.Cast<Recipient>().ToList();
            Fill(_attendees, recipients.Where(r => r.Type != 3));
            Fill(_resources, recipients.Where(r => r.Type == 3));
            var state = _item.RecurrenceState;
            _recurrence.Enabled = _ending.Enabled = _count.Enabled = _until.Enabled = state < 2;
            if (state != 1)
            {
                _recurrence.SelectedIndex = 0;
                return;
            }
            var pattern = _item.GetRecurrencePattern();
            _recurrence.SelectedIndex = pattern.RecurrenceType < 2 ? pattern.RecurrenceType + 1 : -1;
            _ending.SelectedIndex = pattern.NoEndDate ? 0 : pattern.EndsByCount ? 1 : 2;
            _count.Value = Math.Max(1, Math.Min(999, pattern.Occurrences));
            _until.Value = pattern.PatternEndDate;
        }

        private static void Fill(ListBox list, IEnumerable<Recipient> recipients)
        {
            list.Items.Clear();
            list.Items.AddRange(recipients.Cast<object>().ToArray());
        }

        /// <summary>As Outlook's "Invite attendees": the appointment becomes a meeting, then the name is added and resolved.</summary>
        private void AddRecipient(TextBox name, int type)
        {
            if (name.Text.Trim() == "") return;
            if (_item.MeetingStatus == 0) _item.MeetingStatus = 1;
            var recipient = _item.Recipients.Add(name.Text.Trim());
            recipient.Type = type;
            recipient.Resolve();
            name.Text = "";
        }

        private void RemoveRecipient(ListBox list)
        {
            var index = _item.Recipients.Cast<Recipient>().ToList().IndexOf(list.SelectedItem as Recipient);
            if (index >= 0) _item.Recipients.Remove(index + 1);
        }

        private void ApplyRecurrence()
        {
            Commit();
            if (_recurrence.SelectedIndex == 0) _item.ClearRecurrencePattern();
            if (_recurrence.SelectedIndex <= 0) return;
            // As Outlook's recurrence dialog, which refuses an end before the start.
            if (_ending.SelectedIndex == 2 && _until.Value.Date < _item.Start.Date) throw new InvalidOperationException("The end date you entered occurs before the start date.");
            _item.ApplyRecurrence(_recurrence.SelectedIndex - 1, _ending.SelectedIndex == 1 ? (int)_count.Value : 0, _ending.SelectedIndex == 2 ? _until.Value : (DateTime?)null);
        }
    }
}
