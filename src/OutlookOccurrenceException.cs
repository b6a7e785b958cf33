using System;
using System.Runtime.InteropServices;
using QuabeLio.Descriptors;

namespace QuabeLio
{
    /// <summary>
    /// Wraps one entry of a recurrence pattern's exceptions collection and lazily resolves the
    /// appointment item for the occurrence it replaced.
    /// </summary>
    public class OutlookOccurrenceException : OutlookItem
    {
        // Fields
        private readonly OutlookAppointmentItem owningAppointment;
        private readonly Func<Object, DateTime, OutlookAppointmentItem, OutlookAppointmentItem> creator;
        private readonly OutlookAppointmentItem masterAppointment;
        private OutlookAppointmentItem _appointmentItem;
        private bool isOwningAppointment ;

        // Constructors
        public OutlookOccurrenceException(OutlookAppointmentItem owningAppointment, object item, OutlookAppointmentItem masterAppointment, Func<Object, DateTime, OutlookAppointmentItem, OutlookAppointmentItem> creator) : base(item)
        {
            this.owningAppointment = owningAppointment;
            this.creator = creator;
            this.masterAppointment = masterAppointment;
        }

        // Properties
        public OutlookAppointmentItem AppointmentItem
        {
            get
            {
                // Resolved once and cached; later reads return the same wrapper, so a disposed
                // item is never rebuilt.
                if (_appointmentItem == null)
                {
                    object nativeItem = GetNativeAppointmentItem();

                    // When using the Outlook object model GetOccurrence() method to return the appointment
                    // item that corresponds in time to an Outlook recurrence exception, that appointment
                    // item is the same object as the original, owning appointment item of the recurring series.
                    // See http://blogs.msdn.com/b/mstehle/archive/2010/05/17/how-do-i-write-outlook-add-ins-that-work-with-recurring-items-in-exchange-mode.aspx
                    // So create appointment item objects for the occurrence in exceptions only when they are different from the owning appointment item.
                    if (owningAppointment.Item == nativeItem)
                    {
                        // Remembered so ReleaseManagedResources leaves the owning appointment
                        // alone; this wrapper does not own it.
                        isOwningAppointment = true;
                        _appointmentItem = owningAppointment;

                        // The raw object is only a second reference to the owning item, so its COM
                        // reference is released here while the owner's wrapper keeps its own.
                        if (nativeItem.IsComObject())
                            Marshal.ReleaseComObject(nativeItem);

                    }
                    else
                    {
                        // The creator takes ownership of the raw COM object; this wrapper then
                        // owns the result and disposes it on release.
                        this._appointmentItem = creator(nativeItem, this.OriginalDate, masterAppointment);

                    }
                }

                return this._appointmentItem;
            }
        }

        /// <summary>
        /// Returns the raw COM object; the caller must release or wrap it.
        /// </summary>
        internal object GetNativeAppointmentItem()
        {
            return GetProperty<object>("AppointmentItem");
        }

        public bool Deleted
        {
            get
            {
                return GetProperty<bool>("Deleted");
            }
        }

        public DateTime OriginalDate
        {
            get
            {
                return GetProperty<DateTime>("OriginalDate");
            }
        }

        protected override void ReleaseManagedResources()
        {
            // Disposing the owning appointment here would break the owner's wrapper, which is
            // still in use elsewhere.
            if (_appointmentItem != null && !this.isOwningAppointment)
            {
                _appointmentItem.Dispose();
            }
        }
    }
}
