using System;
using System.Collections.Generic;
using System.Linq;
using Tallerel;
using QuabeLio.Calendar;
using QuabeLio.Descriptors;
using QuabeLio.Mapi;
using QuabeLio.Modules;
using QuabeLio.Services;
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

		/// <summary>
		/// The queue is made here, on this start's cache, service and context, and registered for
		/// the appointment module; one taken from the container would be a previous start's.
		/// </summary>
		public CalendarModule(AppointmentDescriptorCache descriptorCache, ISynchronizationService synchronizationService, IOutlookContext context)
		{
			_descriptorCache = descriptorCache;
			_queue = new TallerelCalendarEventQueue(descriptorCache, synchronizationService, context);
			TinyIoCContainer.Current.Register(_queue);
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
			var open = FindOpenAppointment(item);
			CalendarEvent calendarEvent = CreateEvent(item, EventType.ItemAdded);
			var descriptor = calendarEvent.AppointmentDescriptor;
			var original = _known.Values.FirstOrDefault(x => x.Subject == descriptor.Subject && x.Period == descriptor.Period);
			// Known even when the add is suppressed, so that its removal is still sent.
			Remember(descriptor);
			if (Context.GetServerDefinedConfiguration().SuppressItemAddEvent) return;

			if (original != null)
			{
				calendarEvent = new CopyCalendarEvent { AppointmentDescriptor = descriptor, Original = original, Originator = calendarEvent.Originator };
			}
			_queue.Enqueue(calendarEvent);

			if (open != null) open.OnAddedToCalendar();
		}

		private void ItemChanged(object item)
		{
			FindOpenAppointment(item);
			var calendarEvent = CreateEvent(item, EventType.ItemChanged);
			Remember(calendarEvent.AppointmentDescriptor);
			_queue.Enqueue(calendarEvent);

			foreach (var open in FindOpenItemsOfSeries(item)) open.OnChangedInCalendar();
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

		/// <summary>
		/// The open wrapper of a new item took its ApplicationGuid before the item had ids, so it is
		/// found by the global id, and its guid is kept for the item: the events then carry it, and
		/// the queue knows the item is open.
		/// </summary>
		private OutlookAppointmentItem FindOpenAppointment(object item)
		{
			var globalId = item.GetProperty<string>("GlobalAppointmentID");
			var open = Context.FindOpenAppointment(x => x.GlobalAppointmentID == globalId);
			if (open != null) OutlookAppointmentIdManager.Store(open, open.ApplicationGuid);
			return open;
		}

		/// <summary>
		/// The open item itself and, for a series, its open occurrences, whose saves Outlook raises
		/// as changes of the series: an occurrence's global id is the series' with the occurrence's
		/// date in bytes 16 to 19.
		/// </summary>
		private List<OutlookAppointmentItem> FindOpenItemsOfSeries(object item)
		{
			var seriesId = SeriesId(item.GetProperty<string>("GlobalAppointmentID"));
			var open = new List<OutlookAppointmentItem>();
			// The predicate gathers every match; FindOpenAppointment itself gives only the first.
			Context.FindOpenAppointment(x =>
			{
				if (SeriesId(x.GlobalAppointmentID) == seriesId) open.Add(x);
				return false;
			});
			return open;
		}

		private static string SeriesId(string globalId)
		{
			return globalId == null || globalId.Length < 40 ? globalId : globalId.Substring(0, 32) + "00000000" + globalId.Substring(40);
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
