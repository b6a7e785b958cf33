/*
 * Adapts a late-bound Outlook appointment to the base wrapper. The overrides supply the global id,
 * the store and calendar ids, time zones, the owner and the organizer, and read MAPI properties
 * through the item's PropertyAccessor. Related items are wrapped as the same type. With
 * registerEvents, the item's Open, PropertyChange, Write, Send and Close events are raised as the
 * wrapper's own. AttachInspector adds the inspector's Activate, Deactivate and Close events. When
 * the inspector closes, all of these handlers are removed and Closed is raised. Every delegate is
 * kept in a field so that removal uses the instance that was added.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using QuabeLio.Descriptors;
using QuabeLio.Mapi;

namespace QuabeLio
{
	/// <summary>
	/// Wraps an Outlook AppointmentItem, read late-bound. Its MAPI properties are read through the
	/// item's PropertyAccessor, and Outlook's item and inspector events are raised as the
	/// wrapper's own.
	/// </summary>
	public class NativeAppointmentItem : OutlookAppointmentItemBase<object>
	{
		/// <summary>
		/// The doubled braces give literal braces around the property set's id, then the name and
		/// the type follow as four hex digits each; for example, name 0x1234 with type 0x0003 ends
		/// the string in "/12340003".
		/// </summary>
		private const string NamedPropertyNamespace = "http://schemas.microsoft.com/mapi/id/{{{0}}}/{1:X4}{2:X4}";

		/// <summary>
		/// Stays null until AttachInspector is called.
		/// </summary>
		private object _inspector;
		private Action _open, _write, _send, _close, _activate, _deactivate, _inspectorClose;
		private Action<string> _propertyChange;

		/// <summary>
		/// Pass false for short-lived wrappers that are disposed right after a read; no item
		/// handlers are attached then.
		/// </summary>
		public NativeAppointmentItem(object item, IOutlookContext outlookContext, bool registerEvents)
			: base(item, outlookContext, registerEvents)
		{
			if (registerEvents)
			{
				RegisterItemEvents();
			}
		}

		/// <summary>
		/// Used for exception items of a series; it never subscribes to the item's events.
		/// </summary>
		public NativeAppointmentItem(object item, IOutlookContext outlookContext, DateTime originalStartDate, OutlookAppointmentItem masterAppointment)
			: base(item, outlookContext, originalStartDate, masterAppointment)
		{
		}

		/// <summary>
		/// Follows the inspector that shows this item, so its activation and its closing reach
		/// the wrapper.
		/// </summary>
		public void AttachInspector(object inspector)
		{
			_inspector = inspector;
			// The lambdas read ApplicationGuid when the event fires, not when they are attached.
			_activate = () => OnActivated(new AppointmentItemEventArgs(ApplicationGuid));
			_deactivate = () => OnDeactivated(new AppointmentItemEventArgs(ApplicationGuid));
			_inspectorClose = InspectorClosed;
			inspector.AddEventHandler("Activate", _activate);
			inspector.AddEventHandler("Deactivate", _deactivate);
			inspector.AddEventHandler("Close", _inspectorClose);
		}

		private void RegisterItemEvents()
		{
			_open = () => OnOpen(new CancelableAppointmentItemEventArgs(ApplicationGuid));
			_propertyChange = name => OnPropertyChanged(new PropertyChangedEventArgs(name));
			_write = OnItemWrite;
			_send = OnItemSend;
			_close = () => OnClosing(new CancelableAppointmentItemEventArgs(ApplicationGuid));
			Item.AddEventHandler("Open", _open);
			Item.AddEventHandler("PropertyChange", _propertyChange);
			Item.AddEventHandler("Write", _write);
			Item.AddEventHandler("Send", _send);
			Item.AddEventHandler("Close", _close);
		}

		/// <summary>
		/// Removes the item handlers and the inspector handlers using the stored delegates, then
		/// raises Closed; AppointmentModule's cleanup runs on that event.
		/// </summary>
		private void InspectorClosed()
		{
			Item.RemoveEventHandler("Open", _open);
			Item.RemoveEventHandler("PropertyChange", _propertyChange);
			Item.RemoveEventHandler("Write", _write);
			Item.RemoveEventHandler("Send", _send);
			Item.RemoveEventHandler("Close", _close);
			_inspector.RemoveEventHandler("Activate", _activate);
			_inspector.RemoveEventHandler("Deactivate", _deactivate);
			_inspector.RemoveEventHandler("Close", _inspectorClose);
			OnClosed(new AppointmentItemEventArgs(ApplicationGuid));
		}

		/// <summary>
		/// The owner is the mailbox user whose calendar holds the item.
		/// </summary>
		public override ParticipantDescriptor GetAppointmentOwner(bool includeFreeBusy)
		{
			// The names and the SMTP address come from the current profile, while the Exchange
			// address comes from the item's owner; Lastname is left empty.
			var profile = OutlookContext.CurrentProfile;
			return new ParticipantDescriptor
			{
				Firstname = profile.DisplayName,
				Lastname = "",
				SmtpAddress = profile.UserEmailAddress,
				ExchangeAddress = ItemOwnerAddress,
				ResponseType = ParticipantResponseType.Organizer
			};
		}

		public override ParticipantDescriptor GetAppointmentOrganizer()
		{
			// When no participant is marked as organizer, the owner is used instead.
			return this.GetParticipants().FirstOrDefault(x => x.ResponseType == ParticipantResponseType.Organizer) ?? GetAppointmentOwner(false);
		}

		protected override string GetGlobalAppointmentID()
		{
			return GetProperty<string>("GlobalAppointmentID");
		}

		protected override string GetCalendarStoreID()
		{
			// The binary store id is returned as its hex string.
			return LookupMapiProperty(PropTag.PR_STORE_ENTRYID).HexString;
		}

		/// <summary>
		/// The calendar folder's entry id; an occurrence's parent is its series, whose parent is
		/// the folder.
		/// </summary>
		protected override string GetCalendarEntryID()
		{
			var parent = GetProperty<object>("Parent");
			var state = (RecurrenceState)GetProperty<int>("RecurrenceState");
			if (state == RecurrenceState.ApptOccurrence || state == RecurrenceState.ApptException)
			{
				parent = parent.GetProperty<object>("Parent");
			}
			return parent.GetProperty<string>("EntryID");
		}

		protected override TimeZoneInfo GetNativeStartTimeZone()
		{
			return ToTimeZoneInfo(GetProperty<object>("StartTimeZone"));
		}

		protected override TimeZoneInfo GetNativeEndTimeZone()
		{
			return ToTimeZoneInfo(GetProperty<object>("EndTimeZone"));
		}

		protected override TReturn LookupMapiProperty<TReturn>(SPropValuePropTag<TReturn> property)
		{
			// Convert.ChangeType throws InvalidCastException when the value cannot be converted,
			// for example a missing value read as a value type.
			return (TReturn)Convert.ChangeType(GetPropertyAccessorValue(property.Schema), typeof(TReturn));
		}

		protected override BinaryPropertyValue LookupMapiProperty(BinaryPropTag property)
		{
			// The cast throws if the property is not binary.
			return new BinaryPropertyValue((byte[])GetPropertyAccessorValue(property.Schema));
		}

		protected override BinaryPropertyValue LookupNamedMapiProperty(BinaryNamedProperty namedProperty)
		{
			// Using "as" turns a missing or non-binary value into null instead of throwing.
			return new BinaryPropertyValue(GetNamedPropertyValue(namedProperty) as byte[]);
		}

		protected override DateTime LookupNamedMapiProperty(SysTimeNamedProperty namedProperty)
		{
			var value = GetNamedPropertyValue(namedProperty);
			// A missing value reads as default(DateTime), which is DateTime.MinValue.
			return value == null ? default(DateTime) : (DateTime)value;
		}

		protected override long LookupNamedMapiProperty(LongNamedProperty namedProperty)
		{
			// Convert.ToInt64 of null is 0, so a missing value reads as 0.
			return Convert.ToInt64(GetNamedPropertyValue(namedProperty));
		}

		protected override OutlookAppointmentItem WrapNativeItem(object item, bool registerEvents)
		{
			return new NativeAppointmentItem(item, OutlookContext, registerEvents);
		}

		protected override OutlookAppointmentItem WrapNativeExceptionItem(object item, DateTime originalStartTime, OutlookAppointmentItem masterAppointment)
		{
			return new NativeAppointmentItem(item, OutlookContext, originalStartTime, masterAppointment);
		}

		private object GetPropertyAccessorValue(string schemaName)
		{
			// The PropertyAccessor is fetched again on every read.
			return GetProperty<object>("PropertyAccessor").InvokeMethod("GetProperty", schemaName);
		}

		/// <summary>
		/// A named property that is not set reads as missing, as the callers expect.
		/// </summary>
		private object GetNamedPropertyValue(NamedProperty namedProperty)
		{
			// Looks up the PropertySet member by name through reflection and reads its namespace
			// attribute; the [0] index requires every member to carry that attribute.
			var propertySet = typeof(PropertySet).GetField(namedProperty.PropertySet.ToString());
			var nameSpaceId = ((PropertySetNamespaceAttribute)propertySet.GetCustomAttributes(typeof(PropertySetNamespaceAttribute), false)[0]).NameSpaceId;
			try
			{
				return GetPropertyAccessorValue(string.Format(NamedPropertyNamespace, nameSpaceId, namedProperty.PropertyName, namedProperty.PropType));
			}
			catch (COMException)
			{
				// Reading a property that is not set raises COMException, and it is turned into
				// null here for the typed readers above.
				return null;
			}
		}

		private static TimeZoneInfo ToTimeZoneInfo(object outlookTimeZone)
		{
			var id = outlookTimeZone.GetProperty<string>("ID");
			// Outlook's time zone ID is matched against the system's zone ids; when nothing
			// matches, the local zone is used.
			return TimeZoneInfo.GetSystemTimeZones().FirstOrDefault(x => x.Id == id) ?? TimeZoneInfo.Local;
		}
	}
}
