using System;
using System.Collections.Generic;
using System.Linq;
using Tallerel;
using QuabeLio.Calendar;
using QuabeLio.Descriptors;
using QuabeLio.Mapi;
using QuabeLio.Modules;
using TinyIoC;

namespace QuabeLio.Booking
{
	/// <summary>
	/// Follows the calendar folder's items, so changes made outside an open appointment reach the
	/// server through the one calendar event queue, which it shares with the appointment module.
	/// </summary>
	public class CalendarModule : TallerelAddInModule<ThisAddIn>
	{
		private readonly AppointmentDescriptorCache _descriptorCache;
		private readonly TallerelCalendarEventQueue _queue;
		private readonly Dictionary<string, AppointmentDescriptor> _known = new Dictionary<string, AppointmentDescriptor>();
		private readonly object _syncRoot = new object();
		private object _items;
		private Action<object> _itemAdd, _itemChange;
		private Action _itemRemove;

		public CalendarModule(AppointmentDescriptorCache descriptorCache, TallerelCalendarEventQueue queue)
		{
			_descriptorCache = descriptorCache;
			_queue = queue;
			TinyIoCContainer.Current.Register(queue);
		}

		public override InitializationResult Initialize()
		{
			_items = AddIn.Calendar.GetProperty<object>("Items");
			for (var index = _items.GetProperty<int>("Count"); index > 0; index--)
			{
				Remember(Describe(_items.InvokeMethod("Item", index)));
			}

			_itemAdd = item => Handle(() => ItemAdded(item));
			_itemChange = item => Handle(() => ItemChanged(item));
			_itemRemove = () => Handle(ItemRemoved);
			_items.AddEventHandler("ItemAdd", _itemAdd);
			_items.AddEventHandler("ItemChange", _itemChange);
			_items.AddEventHandler("ItemRemove", _itemRemove);
			return InitializationResult.OK;
		}

		public override void Dispose()
		{
			if (_items == null) return;
			_items.RemoveEventHandler("ItemAdd", _itemAdd);
			_items.RemoveEventHandler("ItemChange", _itemChange);
			_items.RemoveEventHandler("ItemRemove", _itemRemove);
		}

		/// <summary>
		/// A new item that has the subject and period of a known one is a copy of it.
		/// </summary>
		private void ItemAdded(object item)
		{
			if (Context.GetServerDefinedConfiguration().SuppressItemAddEvent) return;

			CalendarEvent calendarEvent = CreateEvent(item, EventType.ItemAdded);
			var descriptor = calendarEvent.AppointmentDescriptor;
			var original = _known.Values.FirstOrDefault(x => x.Subject == descriptor.Subject && x.Period == descriptor.Period);
			if (original != null)
			{
				calendarEvent = new CopyCalendarEvent { AppointmentDescriptor = descriptor, Original = original, Originator = calendarEvent.Originator };
			}
			Remember(descriptor);
			_queue.Enqueue(calendarEvent);

			var open = FindOpenAppointment(descriptor.Id);
			if (open != null) open.OnAddedToCalendar();
		}

		private void ItemChanged(object item)
		{
			var calendarEvent = CreateEvent(item, EventType.ItemChanged);
			Remember(calendarEvent.AppointmentDescriptor);
			_queue.Enqueue(calendarEvent);

			var open = FindOpenAppointment(calendarEvent.AppointmentDescriptor.Id);
			if (open != null) open.OnChangedInCalendar();
		}

		/// <summary>
		/// Outlook does not say which item went, so every known item that is no longer in the
		/// folder is removed, described as it was last seen.
		/// </summary>
		private void ItemRemoved()
		{
			var remaining = new HashSet<string>();
			for (var index = _items.GetProperty<int>("Count"); index > 0; index--)
			{
				remaining.Add(_items.InvokeMethod("Item", index).GetProperty<string>("EntryID"));
			}
			foreach (var entryId in _known.Keys.Where(x => !remaining.Contains(x)).ToList())
			{
				var descriptor = _descriptorCache.FindDescriptor(_known[entryId].Id) ?? _known[entryId];
				_known.Remove(entryId);
				_queue.Enqueue(new CalendarEvent { AppointmentDescriptor = descriptor, EventType = EventType.ItemRemoved, Originator = Context.CurrentProfile.DisplayName, GeneratedByCurrentUser = true });
			}
		}

		/// <summary>
		/// The last modifier tells whether the current user made the change, unless the server
		/// wants every change synchronized.
		/// </summary>
		private CalendarEvent CreateEvent(object item, EventType eventType)
		{
			using (var appointment = new NativeAppointmentItem(item, Context, false))
			{
				var originator = appointment.GetMapiProperty(PropTag.PR_LAST_MODIFIER_NAME);
				return new CalendarEvent
				{
					AppointmentDescriptor = appointment.ToFullDescriptor(),
					EventType = eventType,
					Originator = originator,
					GeneratedByCurrentUser = !Context.GetServerDefinedConfiguration().SyncOnlyCalendarEventsGeneratedByProfileUser || originator == Context.CurrentProfile.DisplayName
				};
			}
		}

		private AppointmentDescriptor Describe(object item)
		{
			using (var appointment = new NativeAppointmentItem(item, Context, false))
			{
				var descriptor = appointment.ToFullDescriptor();
				_descriptorCache.UpdateDescriptor(descriptor);
				return descriptor;
			}
		}

		private void Remember(AppointmentDescriptor descriptor)
		{
			_known[descriptor.Id.EntryId] = descriptor;
		}

		private OutlookAppointmentItem FindOpenAppointment(AppointmentId id)
		{
			return Context.FindOpenAppointment(x => x.ApplicationGuid == id.ApplicationGuid);
		}

		private void Handle(Action action)
		{
			try
			{
				lock (_syncRoot) action();
			}
			catch (Exception exception)
			{
				Log.Error(OutlookAddInLogEvents.CalendarEventFailed, "Handling a calendar event failed.", exception);
			}
		}
	}
}
