using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using Tallerel;
using Tallerel.Collections;
using Tallerel.Threading;
using Tallerel.Utils;
using QuabeLio.Abstractions;
using QuabeLio.Descriptors;
using QuabeLio.Mapi;

namespace QuabeLio
{
    /// <summary>
    /// Wrapper class for Outlook appointment items.
    /// Use this subclass of OutlookItem to obtain additional information about recurring appointment series, instances, and exceptions either directly through the 
    /// native objects, e.g. http://msdn.microsoft.com/en-us/library/microsoft.office.interop.outlook.appointmentitem_members.aspx or through calendar store MAPI properties. 
    /// </summary>
    public abstract class OutlookAppointmentItem : OutlookItem
    {
        #region Events

        /// <summary>
        /// Fires when an appointment is opened in Microsoft Outlook.
        /// </summary>
        public event EventHandler<CancelableAppointmentItemEventArgs> Open;

        /// <summary>
        /// Fires when all changes to an appointment have been successfully saved in the server store, even if the user never calls Send or Save.
        /// </summary>
        public event EventHandler<AppointmentItemEventArgs> WasSaved;

        /// <summary>
        /// Fires when an appointment is closing.
        /// </summary>
        public event EventHandler<CancelableAppointmentItemEventArgs> Closing;

        /// <summary>
        /// Fires when an appointment is closed.
        /// </summary>
        public event EventHandler<AppointmentItemEventArgs> Closed;

        /// <summary>
        /// Fires when a property of the appointment is changed. You can use the PropertyChanged event to monitor when a property value of an item is changed.
        /// This event is not guaranteed to fire, but it fires regularly enough that you won't miss changes you are concerned with, such as when a user is 
        /// creating and saving an appointment.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> PropertyChanged;
        
        /// <summary>
        /// Fires when the recurrence pattern changed and the item has been saved. Changes to recurrence patterns are not directly detectable since
        /// the underlying native objects do not expose an event for recurrence pattern changes. To work around this limitation, the class monitors
        /// the recurring pattern in intervals.
        /// </summary>
        public event EventHandler<RecurrenceChangeEventArgs> RecurrenceChanged;

        public event EventHandler<CollectionChangedEventArgs<ParticipantDescriptor>> AttendeesChanged;

        /// <summary>
        /// Fires when the item's inspector gets the focus.
        /// </summary>
        public event EventHandler<AppointmentItemEventArgs> Activated;

        /// <summary>
        /// Fires when the item's inspector loses the focus.
        /// </summary>
        public event EventHandler<AppointmentItemEventArgs> Deactivated;
        #endregion

        #region Members

        private readonly RecurrencePatternMonitor _recurrencePatternMonitor;
        private readonly IOutlookContext outlookContext;
        private readonly string itemOwnerAddress;
        private readonly string parentEntryId;
        private readonly bool hasModifyPermission;
        private readonly InternalAppointmentState _state;
        private readonly bool internalStateInitialized;
        private bool isClosed;
        private OutlookAppointmentItem _masterAppointment;
        private readonly bool _masterAppointmentShouldBeDisposedByCaller;

        private readonly SaveHandler saveHandler = new NullSaveHandler();
        #endregion

        #region Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="item">An Outlook AppointmentItem object.</param>
        protected OutlookAppointmentItem(object item, IOutlookContext outlookContext, bool registerEvents) : this(item, outlookContext,null, null, registerEvents)
        {
            
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="item">An Outlook AppointmentItem object.</param>
        protected OutlookAppointmentItem(object item, IOutlookContext outlookContext, DateTime originalStartTime, OutlookAppointmentItem masterAppointment) : this(item, outlookContext, originalStartTime, masterAppointment, false)
        {
            // Runs after the shared constructor has already cached the state. Only occurrences and
            // exceptions may use this overload; any other RecurrenceState throws here.
            if (RecurrenceState != RecurrenceState.ApptOccurrence && RecurrenceState != RecurrenceState.ApptException)
            {
                throw new ArgumentOutOfRangeException("item", "Expected Appointment to be a recurring appointment occurrence or exception");
            }
        }

        /// <summary>
        /// Shared constructor. Order matters: the COM gate must be open before any native read, the
        /// parent entry id, owner and permission are read before the cached state exists, and
        /// internalStateInitialized is set only after _state is built, so every getter falls back
        /// to live COM reads until then.
        /// </summary>
        private OutlookAppointmentItem(object item, IOutlookContext outlookContext, DateTime? originalStartTime, OutlookAppointmentItem masterAppointment, bool registerEvents) : base(item)
		{
			if (outlookContext == null)
			{
				throw new ArgumentNullException("outlookContext");
			}

            
		    this.outlookContext = outlookContext;

	        _masterAppointment = masterAppointment;
		    // A master passed in by the caller stays owned by the caller. Only a master this
		    // instance wraps itself through Parent is disposed in ReleaseManagedResources.
		    _masterAppointmentShouldBeDisposedByCaller = masterAppointment != null; // For recurrence exceptions, we selectively call Dispose() on master appointments. If caller passes an instance in the constructor, it should not be disposed by this class.
            
            // This must come before the first GetProperty, SetProperty or InvokeMethod call below,
            // because those overrides throw UnsafeCOMInteractionException while the flag is false.
            SafeToCOMInteract = true;

            parentEntryId = GetParentEntryId(); // ParentEntryId might not be safe to access at a later point (e.g. when appointment is irrevocably deleted), so let's get it now.
		    itemOwnerAddress = GetItemOwnerAddress();

            hasModifyPermission = GetHasModifyPermission();

		    // Building the state object syncs every native property and, when registerEvents is
		    // true, subscribes to this item's own events. Until this returns, property getters
		    // read through COM instead of the cache.
		    _state = new InternalAppointmentState(this, originalStartTime, registerEvents);
            // Setting this flips every cached getter from direct COM reads to reads from _state.
            // Setting it before _state is assigned would make those getters dereference null.
            internalStateInitialized = true;

            // This needs the GlobalAppointmentID, so it runs after the state is built and the
            // getter goes through the cache.
            ApplicationGuid = OutlookAppointmentIdManager.GetGuid(this);

		    // Without registered events, the save handler stays the NullSaveHandler and no
		    // recurrence monitor is created, so WasSaved and RecurrenceChanged are never raised by
		    // this instance.
		    if (registerEvents)
            {
                saveHandler = new DefaultSaveHandler(this);
                _recurrencePatternMonitor = new RecurrencePatternMonitor(this);

                _recurrencePatternMonitor.RecurrenceChanged += RecurrencePatternMonitor_RecurrenceChanged;

                EventsRegistered = true;
            }
		}

	    #endregion

        /// <summary>
        /// Indicates whether the userdistinguished name found in the item's exchange store entry id matches the current outlook profile's AddressEntry.UserDistinguishedName.
        /// </summary>
	    public bool PrincipalIsAppointmentOwner
	    {
            // This compares against ItemOwnerAddress, which was fixed at construction, so later
            // profile or store changes are not reflected.
            get { return this.OutlookContext.CurrentProfile.UserDistinguishedName.Equals(ItemOwnerAddress, StringComparison.InvariantCultureIgnoreCase); }
	    }

        public Guid ApplicationGuid { get; private set; }

        public bool HasId
        {
            // Empty and null count the same. For a new item this stays false until the state
            // reloads its ids after a save.
            get { return !string.IsNullOrEmpty(GlobalAppointmentID); }
        }

        public bool WasSent { get; private set; }

        public bool SafeToCOMInteract { get; private set; }

        public string ItemOwnerAddress { get { return itemOwnerAddress; } }

	    public bool HasModifyPermission
	    {
            get { return hasModifyPermission; }
	    }

        public string ParentEntryId { get { return parentEntryId; } }

        public DateTimeRangeWithZone CurrentAppointmentPeriod
        {
            get
            {
                return new DateTimeRangeWithZone(Start, End, TimeZoneInfoHelper.Local); 
            }    
        }

        public DateTimeWithZone? OriginalOccurenceStartTime
        {
            get
            {
                // Before the cached state exists, for example while the state's own constructor is
                // running, the value is computed fresh with no known current period.
                if (!internalStateInitialized)
                {
                    var finder = new OriginalStartTimeFinder(this);
                    return finder.GetOriginalOccurenceStartTime(null);
                }

                return _state.OriginalOccurenceStartTime;
            }
        }

        public string MAPIRecurrenceState
        {
            get
            {
                if (!SafeToCOMInteract) throw new UnsafeCOMInteractionException("Not safe to access MAPIRecurrenceState property");

                // Occurrences and exceptions carry no recurrence blob of their own, so the
                // master's value is returned. The cast throws if Parent is not an
                // OutlookAppointmentItem.
                if (RecurrenceState == RecurrenceState.ApptOccurrence || RecurrenceState == RecurrenceState.ApptException)
                {
                    return ((OutlookAppointmentItem)Parent).MAPIRecurrenceState;
                }

                return GetMapiNamedProperty(NamedProperty.PidLidAppointmentRecur).HexString;
            }
        }

        public DateTime? MAPIExceptionReplaceTime
        {
            get
            {
                if (!SafeToCOMInteract) throw new UnsafeCOMInteractionException("Not safe to access MAPIRecurrenceState property");

                // Only exceptions have a replace time; occurrences and every other state give
                // null.
                return RecurrenceState == RecurrenceState.ApptException 
                    ? GetMapiNamedProperty(NamedProperty.ExceptionReplaceTime) 
                    : (DateTime?)null;
            }
        }

        public OutlookMapiObject MapiObject
        {
            get
            {
                if (!SafeToCOMInteract) throw new UnsafeCOMInteractionException("Not safe to access MapiObject property");

                return new OutlookMapiObject(this.GetProperty<object>("MAPIOBJECT"));
            }
        }

        /// <summary>
        /// Returns the parent object, which can be an AppointmentItem (iff RecurrenceState == ApptOccurrence||ApptException) or a Store or MAPIFolder object.
        /// </summary>
	    public object Parent
	    {
	        get
	        {
	            // Masters and single appointments return their native parent, a folder or a store,
	            // unwrapped. Only occurrences and exceptions are wrapped as an appointment, and
	            // that wrapper is cached.
	            if (!SafeToCOMInteract)
	            {
	                throw new UnsafeCOMInteractionException("Not safe to access Parent property");
	            }

	            if (RecurrenceState == RecurrenceState.ApptMaster || RecurrenceState == RecurrenceState.ApptNotRecurring)
	            {
	                return this.GetProperty<object>("Parent");
	            }

	            // The wrapper is built once and then reused. Because it was created here,
	            // ReleaseManagedResources disposes it, unless the constructor received it from the
	            // caller.
	            if (_masterAppointment == null)
	            {
	                var parent = this.GetProperty<object>("Parent");

	                if (parent is OutlookAppointmentItem)
	                {
	                    return parent; // Callers do not need to explicitly dispose this. This will happen automatically from destructor if not.
	                }
                    else if (parent == null)
	                {
	                    return null;
	                }

	                // The master is wrapped without events, so it gets the NullSaveHandler and no
	                // recurrence monitor.
	                _masterAppointment = WrapNativeItem(parent, false); 
	            }

	            return _masterAppointment;
	        }
	    }

	    /// <summary>
	    /// An item has no EntryID until it is first written to a store, so an empty value means the
	    /// item is still new.
	    /// </summary>
	    public bool IsNew { get { return string.IsNullOrEmpty(EntryID); } }

        /// <summary>
        /// Any sensitivity other than Normal, including Personal, counts as private here.
        /// </summary>
        public bool IsPublic { get { return Sensitivity == Sensitivity.Normal; } }

        public bool IsPrivate { get { return !IsPublic; } }

        public Sensitivity Sensitivity
        {
            /* The Outlook object model for the Sensitivity property is not always correct. If an item was originally delivered as private or marked as private and you 
             * change the item through the Outlook object model without specifying Sensitivity with the olNormal or olPersonal values, the item retains the private 
             * sensitivity. Sensitivity values are sometimes lost in Exchange scenarios.
             * http://msdn.microsoft.com/en-us/library/bb219844.aspx
             */
            get
            {
                // Once the state is initialized this reads the cached value, which
                // HandlePropertyChanged keeps current, instead of reading the native property
                // again.
                return internalStateInitialized ? _state.Sensitivity : this.GetProperty<Sensitivity>("Sensitivity");
            }
        }

        public bool IsRecurring { get { return internalStateInitialized ? _state.IsRecurring : this.GetProperty<bool>("IsRecurring"); } }

        public RecurrenceState RecurrenceState { get { return internalStateInitialized ? _state.RecurrenceState : this.GetProperty<RecurrenceState>("RecurrenceState"); } }

        public DateTime Start
        {
            get { return internalStateInitialized ? _state.Start : this.GetProperty<DateTime>("Start"); }
            // This setter writes to the native item and leaves the cache untouched. The cached
            // Start only changes when Outlook raises PropertyChanged for it.
            set { SetProperty("Start", value); }
        }

        public TimeZoneInfo StartTimeZone
        {
            get { return internalStateInitialized ? _state.StartTimeZone : GetNativeStartTimeZone(); }
        }

        public DateTime End
        {
            get { return internalStateInitialized ? _state.End : this.GetProperty<DateTime>("End"); }
            set { SetProperty("End", value); }
        }

        public TimeZoneInfo EndTimeZone
        {
            get { return internalStateInitialized ? _state.EndTimeZone : GetNativeEndTimeZone(); }
        }

	    /// <summary>
        /// "If the access rights are not set to MODIFY for the Outlook item, the LOGGEDON access right is returned."
        /// Note that the subject of an appointment item may differ from this property due to lazy evaluation ("tagglelessness").
        /// </summary>
        /// <see cref="http://msdn.microsoft.com/en-us/library/microsoft.office.interop.outlook.appointmentitem.subject.aspx"/>
        public string Subject
        {
            get { return internalStateInitialized ? _state.Subject : this.GetProperty<string>("Subject"); }
        }

        public string Location
        {
            get { return internalStateInitialized ? _state.Location : this.GetProperty<string>("Location"); }
            set { SetProperty("Location", value); }
        }

        public MeetingStatus MeetingStatus { get { return internalStateInitialized ? _state.MeetingStatus : this.GetProperty<MeetingStatus>("MeetingStatus"); } }

        /// <summary>
        /// All meetings have an original organizer, though in some cases the actual organizer has changed 
        /// (e.g. due to a recipient choosing "Forward" when receiving an invitation).
        /// </summary>
        public bool IsInvitation
	    {
            get { return MeetingStatus == MeetingStatus.MeetingReceived || MeetingStatus == MeetingStatus.MeetingReceivedAndCanceled; }
	    }

        public bool IsCancelled
        {
            get { return MeetingStatus == MeetingStatus.MeetingCanceled || MeetingStatus == MeetingStatus.MeetingReceivedAndCanceled; }
        }

        public string GlobalAppointmentID
        {
            get
            {
                return internalStateInitialized ? _state.GlobalAppointmentID : GetGlobalAppointmentID();
            }
	    }

        public string EntryID { get { return internalStateInitialized ? _state.EntryID : this.GetProperty<string>("EntryID"); } }

        public int? SequenceNumber
        {
            get
            {
                if (!SafeToCOMInteract) throw new UnsafeCOMInteractionException("Not safe to access SequenceNumber property");
                // Non-meetings have no sequence number. Occurrences use the master's number. A
                // failed MAPI lookup also gives null instead of throwing.
                if (MeetingStatus == MeetingStatus.NonMeeting) return null;

                if (RecurrenceState == RecurrenceState.ApptOccurrence) return ((OutlookAppointmentItem)Parent).SequenceNumber;

                try
                {
                    return (int) GetMapiNamedProperty(NamedProperty.PidLidAppointmentSequence);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

	    /// <summary>
	    /// A copy is returned so callers cannot change the cached attendee collection.
	    /// </summary>
	    public IList<ParticipantDescriptor> Attendees { get { return internalStateInitialized ? new List<ParticipantDescriptor>(_state.Attendees) : this.GetParticipants(); } }

        /// <summary>
        /// This is always read live from COM, never from the cache, because the save logic depends
        /// on its current value.
        /// </summary>
        public bool Saved { get { return GetProperty<bool>("Saved"); } }

        public IOutlookContext OutlookContext { get { return outlookContext; } }

        public bool EventsRegistered { get; private set; }

        #region Public methods
        /// <summary>
        /// Gets a recurrence pattern object for this appointment item.
        /// </summary>
        /// <returns>A recurrence pattern object for this appointment item.</returns>
        public OutlookRecurrencePattern GetRecurrencePattern()
		{
			if (!SafeToCOMInteract)
			{
				throw new UnsafeCOMInteractionException("Not safe to invoke GetRecurrencePattern()");
			}

            // For a single appointment, Parent is a folder, so the as-cast yields a null master.
            var master = (RecurrenceState == RecurrenceState.ApptMaster ? this : Parent as OutlookAppointmentItem); // To increase efficiency, other OutlookAppointmentItems may wrap this one using the exposed members in OutlookRecurrencePattern

            return new OutlookRecurrencePattern(InvokeMethod("GetRecurrencePattern"), this, master,
                (obj, origStart, masterAppt) => { return WrapNativeExceptionItem(obj, origStart, masterAppt); } );
		}
		/// <summary>
		/// Provides access to a specified MAPI property.
		/// </summary>
		/// <typeparam name="TReturn">The Type of the return value.</typeparam>
		/// <param name="property">The property to return.</param>
		/// <returns>The specified property value (type is dependent on arguments used).</returns>
		public TReturn GetMapiProperty<TReturn>(SPropValuePropTag<TReturn> property)
		{
			if (!SafeToCOMInteract)
			{
				throw new UnsafeCOMInteractionException(string.Format("Not safe to invoke GetMapiProperty('{0}')", property.Schema));
			}

			return LookupMapiProperty(property);
		}

		/// <summary>
		/// Provides access to a specified MAPI property.
		/// </summary>
		/// <param name="propTag">The property to return.</param>
		/// <returns>A BinaryPropertyValue which provides access to hex, binary, and string representations.</returns>
		public BinaryPropertyValue GetMapiProperty(BinaryPropTag propTag)
		{
			if (!SafeToCOMInteract)
			{
				throw new UnsafeCOMInteractionException(string.Format("Not safe to invoke GetMapiProperty('{0}')", propTag.Schema));
			}

			return LookupMapiProperty(propTag);
		}

		/// <summary>
		/// Provides access to the value of a MAPI NamedProperty.
		/// </summary>
		/// <param name="namedProperty">The named property to return.</param>
		/// <returns>A BinaryPropertyValue which gives access to hex, string, and binary representations.</returns>
		public BinaryPropertyValue GetMapiNamedProperty(BinaryNamedProperty namedProperty)
		{
			if (!SafeToCOMInteract)
			{
				throw new UnsafeCOMInteractionException(string.Format("Not safe to invoke GetMapiNamedProperty('{0}')", namedProperty.PropertyName));
			}

			return LookupNamedMapiProperty(namedProperty);
		}

        /// <summary>
        /// Provides access to the value of a MAPI NamedProperty.
        /// </summary>
        /// <param name="namedProperty">The named property to return.</param>
        /// <returns>The date and time value of the named property.</returns>
	    public DateTime GetMapiNamedProperty(SysTimeNamedProperty namedProperty)
        {
            if (!SafeToCOMInteract)
			{
				throw new UnsafeCOMInteractionException(string.Format("Not safe to invoke GetMapiNamedProperty('{0}')", namedProperty.PropertyName));
			}

			return LookupNamedMapiProperty(namedProperty);
        }

        public long GetMapiNamedProperty(LongNamedProperty namedProperty)
        {
            if (!SafeToCOMInteract)
			{
				throw new UnsafeCOMInteractionException(string.Format("Not safe to invoke GetMapiNamedProperty('{0}')", namedProperty.PropertyName));
			}

			return LookupNamedMapiProperty(namedProperty);
        }

		/// <summary>
		/// This method is for internal use only, and should not be called directly.
		/// </summary>
		public void OnAddedToCalendar()
		{
            saveHandler.OnAddedToCalendar();
		}

		/// <summary>
		/// This method is for internal use only, and should not be called directly.
		/// </summary>
		public void OnChangedInCalendar()
		{
            // Calendar-change notifications are ignored after close or while the item has unsaved
            // edits.
            if (!isClosed && Saved) saveHandler.OnChangedInCalendar();
		}

        protected void OnItemWrite()
        {
            saveHandler.OnItemWrite();
        }

        protected void OnItemSend()
        {
            WasSent = true;
        }

        #endregion
        #region COM/MAPI lookups

        protected virtual BinaryPropertyValue LookupNamedMapiProperty(BinaryNamedProperty namedProperty)
        {
            return GetMapiHelper().GetNamedProperty(this, namedProperty);
        }

        protected virtual DateTime LookupNamedMapiProperty(SysTimeNamedProperty namedProperty)
        {
            return GetMapiHelper().GetNamedProperty(this, namedProperty);
        }

        protected virtual long LookupNamedMapiProperty(LongNamedProperty namedProperty)
        {
            return GetMapiHelper().GetNamedProperty(this, namedProperty);
        }

		protected virtual MapiHelper GetMapiHelper()
		{
			return new MapiHelper();
		} 

		protected override void SetProperty(string name, object value)
		{
			if (!SafeToCOMInteract)
			{
				throw new UnsafeCOMInteractionException(string.Format("Not safe to invoke SetProperty('{0}')", name));
			}

			base.SetProperty(name, value);
		}

        protected override T GetProperty<T>(string name)
        {
            if (!SafeToCOMInteract)
            {
                throw new UnsafeCOMInteractionException(string.Format("Not safe to invoke GetProperty('{0}')", name));
            }

            return base.GetProperty<T>(name);
        }

        protected override object InvokeMethod(string name, params object[] arguments)
        {
            if (!SafeToCOMInteract)
            {
                throw new UnsafeCOMInteractionException(string.Format("Not safe to invoke InvokeMethod('{0}')", name));
            }

            return base.InvokeMethod(name, arguments);
        }
        #endregion

        #region Virtual members
        public abstract ParticipantDescriptor GetAppointmentOwner(bool includeFreeBusy);

	    public abstract ParticipantDescriptor GetAppointmentOrganizer();
        #endregion

        #region Events

        protected void OnRecurrencePatternChanged(RecurrenceChangeEventArgs e)
		{
			if (RecurrenceChanged != null) RecurrenceChanged(this, e);
		}

		protected void OnClosing(CancelableAppointmentItemEventArgs e)
		{
			if (Closing != null) Closing(this, e);
		}

		protected void OnClosed(AppointmentItemEventArgs e)
		{
			// If this is an appointment which which has just been sent, it may still receive updated properties. Let's just instead ensure that the cache is
			// updated with the latest id's here, since they should be definitive.
            isClosed = true;
            // The ids are stored before the save handler runs, so OnClosed can still raise
            // WasSaved with the matching ApplicationGuid.
            if (!string.IsNullOrEmpty(GlobalAppointmentID)) OutlookAppointmentIdManager.Store(this, ApplicationGuid);

            saveHandler.OnClosed();

            if (Closed != null) Closed(this, e);
            // After this point every COM-backed member throws, and ToString reports the item as
            // disposed.
            SafeToCOMInteract = false;
        }

		protected void OnOpen(CancelableAppointmentItemEventArgs e)
		{
			if (Open != null) Open(this, e);
		}

		protected void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (PropertyChanged != null) PropertyChanged(this, e);
		}

		protected void OnActivated(AppointmentItemEventArgs e)
		{
			if (Activated != null) Activated(this, e);
		}

		protected void OnDeactivated(AppointmentItemEventArgs e)
		{
			if (Deactivated != null) Deactivated(this, e);
		}

		#endregion

        #region Overrides 

        protected override void ReleaseManagedResources()
		{
			// Possible that we have a wrapped master recurring appointment instantiated. 
			// We should unless it was passed to constructor by caller, otherwise Dispose it.
			if (!_masterAppointmentShouldBeDisposedByCaller && _masterAppointment != null)
			{
				_masterAppointment.Dispose();
			}

			if (_recurrencePatternMonitor != null) _recurrencePatternMonitor.Dispose();

			base.ReleaseManagedResources();
		}
        #endregion
        #region private members

	    protected abstract string GetGlobalAppointmentID();
        protected abstract string GetCalendarStoreID();
	    protected abstract string GetCalendarEntryID();
        protected abstract TimeZoneInfo GetNativeStartTimeZone();
        protected abstract TimeZoneInfo GetNativeEndTimeZone();
        protected abstract TReturn LookupMapiProperty<TReturn>(SPropValuePropTag<TReturn> property);
        protected abstract BinaryPropertyValue LookupMapiProperty(BinaryPropTag property);
        protected abstract OutlookAppointmentItem WrapNativeItem(object item, bool registerEvents);
        protected abstract OutlookAppointmentItem WrapNativeExceptionItem(object item, DateTime originalStartTime, OutlookAppointmentItem masterAppointment);

        private string GetParentEntryId()
	    {
            return GetCalendarEntryID();
	    }

        private string GetItemOwnerAddress()
	    {
            // For an Exchange profile, the owner is taken from the DN stored in the calendar store
            // entry id. Any other profile always uses the current profile's DN.
            if (this.OutlookContext.CurrentProfile.IsExchangeProfile)
            {
                var dn = Utils.ParseLegacyExchangeDistinguishedNameFromStoreEntryId(GetCalendarStoreID().ConvertFromHexString());

                // Privately delegated exchange calendars have another store provider, so we need to extract the DN regardless of which profile is
                // current. Otherwise, bail out. (Use of string literal is fine, since Outlook exclusively uses these in the Exchange store:
                // MAPIUID EMSMDBUID;  // "5494A1C0297F101BA58708002B2A2517"
                // MAPIUID EMSAB_INT_UID; "38A1BB1005E5101AA1BB08002B2A56C2" 
                if (LookupMapiProperty(PropTag.PR_MDB_PROVIDER).HexString.ToUpperInvariant() == "5494A1C0297F101BA58708002B2A2517")
                {
                    // Verify that we got the same DN from the entryId as from the profile.
                    if (!dn.Equals(this.OutlookContext.CurrentProfile.UserDistinguishedName, StringComparison.OrdinalIgnoreCase))
                    {
                        Log.Info(
                            UncategorizedLogEvents.Uncategorized_275,
                            string.Format(
                                "The appointment was determined to belong to the current Outlook user profile, however the DN obtained from the Appointment's store ID ({0}) doesn't match the DN of the profile ({1})",
                                dn, this.OutlookContext.CurrentProfile.UserDistinguishedName));
                    }
                    return this.OutlookContext.CurrentProfile.UserDistinguishedName;
                }
                else
                {
                    // Appointment does not belong to current profile, so returning the delegate mailbox's DN.
                    return dn;
                }
            }

            return this.OutlookContext.CurrentProfile.UserDistinguishedName;
	    }

        private bool GetHasModifyPermission()
	    {
            if (!SafeToCOMInteract) throw new UnsafeCOMInteractionException("Not safe to invoke GetHasModifyPermission()");

            // MODIFY is treated as a bit flag, so all of its bits must be present. Any extra
            // rights do not matter.
            return (this.GetAppointmentItemAccessRights() & AppointmentItemAccessRights.MODIFY) == AppointmentItemAccessRights.MODIFY;
		}

		private void RecurrencePatternMonitor_RecurrenceChanged(object sender, RecurrenceChangeEventArgs e)
		{
			OnRecurrencePatternChanged(e);
		}

		#endregion
        #region Utilities

		public override string ToString()
        {
            try
            {
                var period = new DateTimeRange(Start, End).ToTimeString();
                if (IsNew) return string.Format("New appointment [{0}] ", period);

                if (!IsRecurring) return string.Format("Appointment [\"{0}\", {1}, GID: {2}]", Subject, period, GlobalAppointmentID);

                if (RecurrenceState == RecurrenceState.ApptMaster) return string.Format("Recurring appointment series [\"{0}\", Original period: {1}, GID: {2}]", Subject, period, GlobalAppointmentID);

                return string.Format("Recurring appointment {0} [\"{1}\", OriginalOccurrenceStartTime: {2}, Period: {3}, GID: {4}]",
                                     (RecurrenceState == RecurrenceState.ApptOccurrence ? "occurrence" : "exception"), Subject, OriginalOccurenceStartTime, period, GlobalAppointmentID);
            }
            catch (UnsafeCOMInteractionException)
            {
                return "Disposed OutlookAppointmentItem";
            }
            catch (Exception ex)
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_577, "Error in OutlookAppointmentItem.ToString()", ex);
                return ex.ToAggregatedErrorMessage();
            }
        }
 
        #endregion

        /// <summary>
        /// This is a cache of native appointment values that lives for the wrapper's lifetime. It
        /// is kept current through PropertyChanged, WasSaved, RecurrenceChanged and Closed when
        /// events are registered; otherwise it holds a snapshot taken at construction.
        /// </summary>
        private class InternalAppointmentState
		{
		    #region Constants, static members

		    /// <summary>
		    /// This is a logical call-context key. While it is set on the current flow, a pending
		    /// recurrence-state revalidation is skipped and the old cached value is returned.
		    /// </summary>
		    private const string PostponeRecurrenceStateRevalidationFlag = "__PostponeRecurrenceStateRevalidation";

		    private static readonly NullPropertyInfo NullProperty = new NullPropertyInfo();

			/// <summary>
			/// This is a static cache of property-name lookups shared by all instances. Names with
			/// no matching property are stored as NullProperty so a failed reflection lookup is not
			/// repeated.
			/// </summary>
			private static readonly Dictionary<string, PropertyInfo> SupportedProperties = new Dictionary<string, PropertyInfo>();
			#endregion

            private readonly OutlookAppointmentItem _item;
		    
		    private DateTimeWithZone? _originalOccurrenceStartTime;
		    private bool _originalOccurrenceStartTimeCalculated;
		    private RecurrenceState _recurrenceState;
		    private bool idsPotentiallyAvailable;
            private bool recurrenceStateMustBeRevalidated;
			
			private readonly AttendeeChangedPatternMatcher _attendeeChangedPatternMatcher;
            private readonly UpdateCollection<ParticipantDescriptor> _attendees;
		    private readonly bool initialized;

			#region State change members 
			public Sensitivity Sensitivity { get; private set; }

			public bool IsRecurring { get; private set; }
            public RecurrenceState RecurrenceState
            {
                get
                {
                    // The state is re-read at most once after a save of an occurrence.
                    // Revalidation clears the flag, then also recomputes the original start time.
                    if (recurrenceStateMustBeRevalidated)
                    {
                        if (CallContext.LogicalGetData(PostponeRecurrenceStateRevalidationFlag) == null)
                            RevalidateRecurrenceState();
                    }

                    return _recurrenceState;
                }
                private set { _recurrenceState = value; }
            }

		    private void RevalidateRecurrenceState()
            {
                _recurrenceState = _item.GetProperty<RecurrenceState>("RecurrenceState");
                recurrenceStateMustBeRevalidated = false;

                RecalculateOriginalOccurrenceStartTime();
            }

            public DateTime Start { get; private set; }
	        public TimeZoneInfo StartTimeZone { get; private set; }
            public DateTime End { get; private set; }
            public TimeZoneInfo EndTimeZone { get; private set; }
	        public DateTimeRange OriginalAppointmentPeriod { get; private set; }

            public string Subject { get; private set; }
            public string Location { get; private set; }
            public MeetingStatus MeetingStatus { get; private set; }
            public string EntryID
		    {
		        get
		        {
                    TryUpdateIds();
		            return _entryID;
		        }
                private set { _entryID = value; }
		    }
		    /// <summary>
		    /// These fields start empty instead of null so the IsNullOrEmpty checks and HasId
		    /// behave the same either way.
		    /// </summary>
		    private string _entryID = "";

            public string GlobalAppointmentID
		    {
                get
                {
                    TryUpdateIds();
                    return _globalAppointmentID;
                }
                private set { _globalAppointmentID = value; }
		    }
		    private string _globalAppointmentID = "";

		    public DateTimeWithZone? OriginalOccurenceStartTime
		    {
                get
                {
                    if (!_originalOccurrenceStartTimeCalculated)
                    {
                        RecalculateOriginalOccurrenceStartTime();
                    }

                    return _originalOccurrenceStartTime;
                }
            }

            public IList<ParticipantDescriptor> Attendees { get { return _attendees.ToList(); } }
            #endregion

            #region Construction
            internal InternalAppointmentState(OutlookAppointmentItem item, DateTime? originalStartTime, bool registerEvents)
			{
			    if (item == null) throw new ArgumentNullException("item");
                _item = item;

                // Attendees are compared by email address, so Update raises Changed only for
                // additions and removals by address.
                _attendees = new UpdateCollection<ParticipantDescriptor>(ParticipantEmailAddressEqualityComparer.Instance);
				
                SyncAllNativeProperties();
                OriginalAppointmentPeriod = CalculateOriginalAppointmentPeriod(originalStartTime);

                // For recurring items, the original occurrence start is seeded from the computed
                // original period in the local zone, so it is not looked up lazily later.
                if (IsRecurring)
			    {
                    UpdateOriginalOcccurenceStartTime(OriginalAppointmentPeriod.Start.InTimeZone(TimeZoneInfoHelper.Local));
			    }

			    if (registerEvents)
			    {
			        _item.RecurrenceChanged += HandleRecurrenceChanged;
					_item.PropertyChanged += HandlePropertyChanged;
					_item.WasSaved += HandleWasSaved;
					_item.Closed += HandleClosed;

                    _attendees.Changed += (sender, args) =>
                    {
                        var handler = _item.AttendeesChanged;
                        if (handler != null) handler(_item, args);
                    };

			        _attendeeChangedPatternMatcher = new AttendeeChangedPatternMatcher();
			        _attendeeChangedPatternMatcher.AttendeesChanged += (sender, args) =>
                    {
                        if (_attendeeChangedPatternMatcher.IsDisposed) return; // New Changed invocation might be scheduled after object is disposed.

                        // The matcher is turned off while the participants are re-read, so the
                        // change notifications caused by this refresh do not schedule another one.
                        _attendeeChangedPatternMatcher.Enabled = false; // Ignore changes to required attendees as we're about to update this property manually.

                        lock (_attendees)
                        {
                            _attendees.Update(_item.GetParticipants());
                        }

			            _attendeeChangedPatternMatcher.Enabled = true;
                    };
			    }

			    // From here on, GetOriginalOccurenceStartTime passes OriginalAppointmentPeriod
			    // instead of letting the finder work out the period itself.
			    initialized = true;
            }

		    private void SyncAllNativeProperties()
		    {
                IsRecurring = _item.GetProperty<bool>("IsRecurring");
		        Sensitivity = _item.GetProperty<Sensitivity>("Sensitivity");
		        RecurrenceState = _item.GetProperty<RecurrenceState>("RecurrenceState");

		        Start = _item.GetProperty<DateTime>("Start");
		        End = _item.GetProperty<DateTime>("End");

                Subject = _item.GetProperty<string>("Subject");
                Location = _item.GetProperty<string>("Location");
                MeetingStatus = _item.GetProperty<MeetingStatus>("MeetingStatus");

				EntryID = _item.GetProperty<string>("EntryID");
                GlobalAppointmentID = _item.GetGlobalAppointmentID();

		        StartTimeZone = _item.GetNativeStartTimeZone();
		        EndTimeZone = _item.GetNativeEndTimeZone();

                lock (_attendees)
                {
                    _attendees.Update(_item.GetParticipants());
                }
            }

            private void UpdateOriginalOcccurenceStartTime(DateTimeWithZone? originalStart)
            {
                _originalOccurrenceStartTime = originalStart;
                _originalOccurrenceStartTimeCalculated = true;
            }

            private void RecalculateOriginalOccurrenceStartTime()
            {
                UpdateOriginalOcccurenceStartTime(GetOriginalOccurenceStartTime());
            }

            /// <summary>
            /// Builds the period the item had before any unsaved edit. The current duration is
            /// always kept; only the start may move. For example, a 09:00–10:00 item whose stored
            /// start is 08:00 gives 08:00–09:00.
            /// </summary>
            private DateTimeRange CalculateOriginalAppointmentPeriod(DateTime? originalStartTime)
            {
                // Given an exception in a series' map, what was the original appointment start/duration?
                // GetOriginalOccurenceStartTime will return non-null values only after a recurring appointment has been
                // saved, so we are going by the appointment start & duration instead.

                var durationWidth = End.Subtract(Start);
                var requestedStart = Start;

                if (RecurrenceState == RecurrenceState.ApptOccurrence || RecurrenceState == RecurrenceState.ApptException)
                {
                    // A saved occurrence whose original start is already known skips the lookup.
                    // Otherwise the finder is asked, and the current start is kept if it returns
                    // null.
                    if (_item.Saved && originalStartTime.HasValue)
                    {
                        // Setting the original start here is an optimization for the case that we are constructing an exception following a save event, and thus already
                        // know the start time of the item in the map.
                        requestedStart = originalStartTime.Value;
                    }
                    else
                    {
                        var orig = GetOriginalOccurenceStartTime();
                        if (orig.HasValue) requestedStart = orig.Value.LocalTime;
                    }
                }
                else if (RecurrenceState == RecurrenceState.ApptNotRecurring && !_item.IsNew && !_item.Saved)
                {
                    requestedStart = TimeZoneInfo.ConvertTimeFromUtc(_item.GetMapiNamedProperty(NamedProperty.PidLidAppointmentStartWhole), TimeZoneInfoHelper.Local);
                }

                var requestedEnd = requestedStart.Add(durationWidth);

                return new DateTimeRange(requestedStart, requestedEnd);
            }

            private DateTimeWithZone? GetOriginalOccurenceStartTime()
            {
                var finder = new OriginalStartTimeFinder(_item);

                DateTimeRange currentPeriod = null;
                if (initialized) // If we are inside the constructor, we'll have to ask the calculation to determine the current period itself.
                {
                    currentPeriod = OriginalAppointmentPeriod; // These getters lazy-load and will call this method when not initialized yet.
                }

                return finder.GetOriginalOccurenceStartTime(currentPeriod);
            }
            #endregion

            #region Event handlers

            private void TryUpdateIds()
            {
                // The ids are fetched again only while EntryID is still empty and a save has been
                // seen. Once EntryID is set, this never reads from COM again.
                if (string.IsNullOrEmpty(_entryID) && idsPotentiallyAvailable)
                {
                    _entryID = _item.GetProperty<string>("EntryID");
                    _globalAppointmentID = _item.GetGlobalAppointmentID();
                }
            }

			private PropertyInfo GetStateProperty(string propertyName)
			{
				PropertyInfo p;
				if (!SupportedProperties.TryGetValue(propertyName, out p))
				{
					// Only public properties of this state class with a matching name are updated
					// from PropertyChanged. Private setters still work because SetValue goes
					// through reflection.
					p = GetType().GetProperty(propertyName) ?? NullProperty;
					SupportedProperties[propertyName] = p;
				}

			    return p == NullProperty ? null : p;
			}

			// handle indirect change notification from wrapped object
			private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				LogPropertyChangedEvent(e);

				// This runs before the reflection update so that every name reaches the matcher,
				// including ones with no state property.
				_attendeeChangedPatternMatcher.RecordPropertyChanged(e.PropertyName);

				// get corresponding state property and update
				var p = GetStateProperty(e.PropertyName);
				if (p != null)
				{
					// lookup via property and use value
					var value = _item.GetProperty<object>(e.PropertyName);
					// The raw native value is assigned by reflection, so its runtime type must
					// match the state property's type or SetValue throws.
					p.SetValue(this, value, null);
				}

				// Time zones have no same-named state property, so they are refreshed by hand when
				// the zone-specific start or end changes.
				if (e.PropertyName == "StartInStartTimeZone")
				{
				    StartTimeZone = _item.GetNativeStartTimeZone();
				}
				if (e.PropertyName == "EndInEndTimeZone")
				{
				    EndTimeZone = _item.GetNativeEndTimeZone();
				}
			}

		    private void LogPropertyChangedEvent(PropertyChangedEventArgs e)
		    {
                DebugLogPropertyChangedEvent(e);
                ReleaseLogPropertyChangedEvent(e);
		    }

		    /// <summary>
		    /// Conditional means calls to this method are removed unless DEBUG is defined.
		    /// Likewise, the release logger below runs only when a RELEASE symbol is defined.
		    /// </summary>
		    [Conditional("DEBUG")]
            private void DebugLogPropertyChangedEvent(PropertyChangedEventArgs e)
            {
                var pValue = _item.GetProperty<object>(e.PropertyName);
                Log.Info(UncategorizedLogEvents.Uncategorized_269,
                    string.Format("Property '{0}:{1}' changed: {2} [Saved={3}]", pValue.GetType(), e.PropertyName, pValue, _item.Saved));
            }

		    [Conditional("RELEASE")]
            private void ReleaseLogPropertyChangedEvent(PropertyChangedEventArgs e)
            {
                Log.Info(UncategorizedLogEvents.Uncategorized_270,
                    string.Format("Property '{0}' changed", e.PropertyName));
            }

		    // handle indirect change notification from wrapped object
			private void HandleRecurrenceChanged(object sender, RecurrenceChangeEventArgs e)
			{
				// look up argument properties directly from wrapped object
				IsRecurring = _item.GetProperty<bool>("IsRecurring");
				RecurrenceState = _item.GetProperty<RecurrenceState>("RecurrenceState");

                RecalculateOriginalOccurrenceStartTime();
			}

			// handle indirect save notification from wrapped object
			private void HandleWasSaved(object sender, AppointmentItemEventArgs e)
			{
				// update entry id/global id if empty && recurrent master or standalone
			    OriginalAppointmentPeriod = new DateTimeRange(Start, End);
			    idsPotentiallyAvailable = true;

                // An occurrence may have become an exception by this save. Its state is re-read
                // now, then flagged for one more check that is held back for the rest of this
                // logical call flow.
                if (RecurrenceState == RecurrenceState.ApptOccurrence)
                {
                    RevalidateRecurrenceState();
                    PrepareRecurrenceStateForRevalidation();
                }
			}

		    public void OnNewAppointmentWrite()
            {
                HandleWasSaved(null, null);
            }

            private void PrepareRecurrenceStateForRevalidation()
            {
                // The flag lives in the logical call context, so it flows to work started from
                // this call, and the deferred revalidation only happens on a flow without it.
                CallContext.LogicalSetData(PostponeRecurrenceStateRevalidationFlag, true);
                recurrenceStateMustBeRevalidated = true;
            }

            private void HandleClosed(object sender, AppointmentItemEventArgs e)
            {
                // The matcher is disposed first so no debounced attendee refresh runs against a
                // closing item.
                _attendeeChangedPatternMatcher.Dispose();

                try
                {
                    // don't update properties from olItemDeleted wrapped object, since it resets their values.
                    if (MeetingStatus != MeetingStatus.MeetingCanceled || !_item.WasSent)
                    {
                        SyncAllNativeProperties();

                        // Outlook appointment values of deleted items can't be trusted anymore. Reset these to the original values.
                        if (!_item.Saved && !_item.IsNew)
                        {
                            Start = OriginalAppointmentPeriod.Start;
                            End = OriginalAppointmentPeriod.End;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(UncategorizedLogEvents.Uncategorized_576, ex.Message, ex);
                }
            }

		    #endregion

            #region Inner classes

            private class AttendeeChangedPatternMatcher : IDisposable
		    {
                public bool Enabled { get; set; }
                public bool IsDisposed { get; private set; }

                /// <summary>
                /// Changes closer together than 200 ms are merged into one notification; the
                /// debounced action can run after Dispose, so it checks IsDisposed again.
                /// </summary>
                private readonly Debouncer _debouncer = new Debouncer(TimeSpan.FromMilliseconds(200));

		        public AttendeeChangedPatternMatcher()
		        {
		            Enabled = true;
		        }

                public void RecordPropertyChanged(string name)
                {
                    if (name == "RequiredAttendees")
                    {
                        _debouncer.Schedule(() =>
                            {
                                var handler = AttendeesChanged;
                                if (handler != null && Enabled && !IsDisposed)
                                    handler(this, EventArgs.Empty);
                            });
                    }
                }


                public void Dispose()
                {
                    _debouncer.Dispose();

                    Enabled = false;
                    IsDisposed = true;
                }

                public event EventHandler AttendeesChanged;
            }

			/// <summary>
			/// This is a sentinel stored in the reflection cache to mark a name that has no
			/// property. It is only ever compared by reference, and any member access on it throws.
			/// </summary>
			private class NullPropertyInfo : PropertyInfo
			{
				#region Implementation of MemberInfo

				public override Type DeclaringType
				{
					get { throw new InvalidOperationException(); }
				}

				public override string Name
				{
					get { throw new InvalidOperationException(); }
				}

				// ReSharper disable SuspiciousTypeConversion.Global
				public override object[] GetCustomAttributes(Type attributeType, bool inherit)
				// ReSharper restore SuspiciousTypeConversion.Global
				{
					throw new InvalidOperationException();
				}

				// ReSharper disable SuspiciousTypeConversion.Global
				public override object[] GetCustomAttributes(bool inherit)
				// ReSharper restore SuspiciousTypeConversion.Global
				{
					throw new InvalidOperationException();
				}

				public override bool IsDefined(Type attributeType, bool inherit)
				{
					throw new InvalidOperationException();
				}

				public override Type ReflectedType
				{
					get { throw new InvalidOperationException(); }
				}

				#endregion

				#region Implementation of PropertyInfo

				public override PropertyAttributes Attributes
				{
					get { throw new InvalidOperationException(); }
				}

				public override bool CanRead
				{
					get { throw new InvalidOperationException(); }
				}

				public override bool CanWrite
				{
					get { throw new InvalidOperationException(); }
				}

				public override MethodInfo[] GetAccessors(bool nonPublic)
				{
					throw new InvalidOperationException();
				}

				public override MethodInfo GetGetMethod(bool nonPublic)
				{
					throw new InvalidOperationException();
				}

				public override ParameterInfo[] GetIndexParameters()
				{
					throw new InvalidOperationException();
				}

				public override MethodInfo GetSetMethod(bool nonPublic)
				{
					throw new InvalidOperationException();
				}

				public override object GetValue(object obj, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture)
				{
					throw new InvalidOperationException();
				}

				public override Type PropertyType
				{
					get { throw new InvalidOperationException(); }
				}

				public override void SetValue(object obj, object value, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture)
				{
					throw new InvalidOperationException();
				}

				#endregion
			}
			#endregion
        }

		private abstract class SaveHandler
		{
            public abstract void OnItemWrite();
            public abstract void OnAddedToCalendar();
            public abstract void OnClosed();
            public abstract void OnChangedInCalendar();
        }

        /// <summary>
        /// This handler is used when events are not registered, so save notifications are dropped
        /// and WasSaved is never raised.
        /// </summary>
        private class NullSaveHandler : SaveHandler
        {
            public override void OnItemWrite()
            {
                // Ignore this, not a valid item anyway.
            }

            public override void OnAddedToCalendar()
            {
                // Ignore this, not a valid item anyway.
            }

            public override void OnClosed()
            {
                // Ignore this, not a valid item anyway.
            }

            public override void OnChangedInCalendar()
            {
                // Ignore this, not a valid item anyway.
            }
        }

        private class DefaultSaveHandler : SaveHandler
        {
            private readonly OutlookAppointmentItem item;
            private bool itemWritten;
            private bool itemSaved;
            private bool saving;

            private bool HasId { get { return item.HasId; } }
            private InternalAppointmentState State { get { return item._state; } }
            private Sensitivity Sensitivity { get { return item.Sensitivity; } }
            private Guid ApplicationGuid { get { return item.ApplicationGuid; } }

            public DefaultSaveHandler(OutlookAppointmentItem item)
            {
                this.item = item;
            }

            /// <summary>
            /// An item that is already saved when written, or an item that belongs to someone else
            /// and is not Normal sensitivity, raises WasSaved right away. Otherwise the write is
            /// remembered so a later calendar change or close can raise it.
            /// </summary>
            public override void OnItemWrite()
            {
                itemSaved = item.Saved;
                itemWritten = true;

                // When no id is known yet, the state is told to fetch ids lazily and to reset its
                // baseline period.
                if (!HasId) State.OnNewAppointmentWrite();

                if (itemSaved || (!item.PrincipalIsAppointmentOwner && Sensitivity != Sensitivity.Normal))
                {
                    Log.Info(UncategorizedLogEvents.Uncategorized_271, "Invoking OnWasSaved from OnItemWrite");
                    OnWasSaved();
                }
            }

            public override void OnAddedToCalendar()
            {
                if (saving)
                {
                    // Prevent re-entrancy. OnWasSaved (below) might set props (resulting in OnChangedInCalendar, 
                    // which might set EntryID, triggering RecurrencePatternMonitor_HandleSaved. 
                    return;
                }

                if (!HasId) throw new InvalidOperationException("Appointment must have been assigned a GlobalAppointmentID before invoking this method");

                Log.Info(UncategorizedLogEvents.Uncategorized_272, "Invoking OnWasSaved from OnAddedToCalendar");
                OnWasSaved();
            }

            public override void OnChangedInCalendar()
            {
                if (saving)
                {
                    return;
                }

                if (!HasId) throw new InvalidOperationException("Appointment must have been assigned a GlobalAppointmentID before invoking this method");

                // Invoke WasSaved if this is the first time it has been saved. OnItemWrite won't catch changes to appointments that were immediately saved, such as instances.
                if (!itemSaved && itemWritten && item.Saved)
                {
                    Log.Info(UncategorizedLogEvents.Uncategorized_273, "Invoking OnWasSaved from OnChangedInCalendar");
                    OnWasSaved();
                }
            }

            public override void OnClosed()
            {
                // if item has been saved before closing and WasSaved wasn't triggered before closing,
                // then invoke OnWasSaved before closing.

                if (itemWritten && !itemSaved)
                {
                    Log.Info(UncategorizedLogEvents.Uncategorized_274, "Invoking OnWasSaved from OnClosed");
                    OnWasSaved();
                }
            }

            /// <summary>
            /// The flags are set before the event is raised, so nested calendar notifications that
            /// the handlers trigger return early. The saving flag stays set if a handler throws.
            /// </summary>
            private void OnWasSaved()
            {
                itemSaved = true;
                saving = true;
                itemWritten = false;

                if (item.WasSaved != null)
                    item.WasSaved(item, new AppointmentItemEventArgs(ApplicationGuid));

                saving = false;
            }
        }
    }
}
