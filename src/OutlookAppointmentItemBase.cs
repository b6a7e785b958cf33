/*
 * Typed wrapper over OutlookAppointmentItem: both constructors pass their arguments straight to
 * the base, and Item re-exposes the base object as T.
 */
namespace QuabeLio
{
    public abstract class OutlookAppointmentItemBase<T> : OutlookAppointmentItem
    {
        protected OutlookAppointmentItemBase(T item, IOutlookContext outlookContext, bool registerEvents)
            : base(item, outlookContext, registerEvents)
        {
        }

        protected OutlookAppointmentItemBase(T item, IOutlookContext outlookContext, System.DateTime originalStartDate, OutlookAppointmentItem masterAppointment)
            : base(item, outlookContext, originalStartDate, masterAppointment)
        {
        }

        public new T Item
        {
            // The cast runs on every read, so a base.Item that is not of type T makes this getter
            // throw.
            get { return (T)base.Item; }
            protected set { base.Item = value; }
        }
    }
}
