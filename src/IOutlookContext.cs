/*
 * Main Outlook context. It gives access to add-in info, the current appointment, profile, UI
 * factory, window, culture, Office version and connection mode. It can register appointment items,
 * check and find open appointments, and resolve services.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using QuabeLio.Contexts;
using QuabeLio.Runtime;

namespace QuabeLio
{
    public interface IOutlookContext : IOutlookContextBase
    {
        AugmentedOutlookAddInInfo AddInInfo { get; }
        IAppointmentContext CurrentAppointmentContext { get; }
        OutlookProfile CurrentProfile { get; }
        IAppointmentContext AddAppointmentItem(OutlookAppointmentItem item);
        OutlookUIFactory UIFactory { get; }
        IWin32Window OutlookWindow { get; }
        CultureInfo CurrentCulture { get; }

        OfficeVersion OfficeVersion { get; }

        ExchangeConnectionMode ExchangeConnectionMode { get; }

        bool IsAppointmentOpen(Guid appointmentGuid);
        OutlookAppointmentItem FindOpenAppointment(Func<OutlookAppointmentItem, bool> predicate);

        T Resolve<T>();
    }

    /// <summary>
    /// The generic form exposes the specific add-in type, and because T is covariant it can be used
    /// as a context for a base add-in type.
    /// </summary>
    public interface IOutlookContext<out T> : IOutlookContext where T : IOutlookAddIn
    {
        T AddIn { get; }
    }
}
