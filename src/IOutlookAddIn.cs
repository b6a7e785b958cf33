/*
 * Contract for an add-in. It decides whether to activate for a context, and it exposes the
 * profile, UI factory, culture, Outlook version, Exchange connection mode, service resolution and
 * a participant resolver factory.
 */
using System;
using System.Globalization;

namespace QuabeLio
{
    public interface IOutlookAddIn
    {
        bool ShouldBeActivated(IOutlookContext context);

        OutlookProfile CurrentProfile { get; }

        OutlookUIFactory UIFactory { get; }

        CultureInfo CurrentCulture { get; }
        Version OutlookProductVersion { get; }
        ExchangeConnectionMode ExchangeConnectionMode { get; }

        
        T Resolve<T>();
        IParticipantResolver CreateParticipantResolver();
    }
}
