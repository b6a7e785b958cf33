/*
 * Turns Localizable items into text for the culture of the current OutlookContext, or en-US when
 * there is none. One DefaultLocalizer is built on first use and then reused. When it returns
 * nothing for a non-English language, a one-off en-US localizer is tried instead. Without a
 * context, the resource provider echoes the resource key back as the text.
 */
using System.Globalization;
using Tallerel.Localization;

namespace QuabeLio.Localization
{
    public static class Localizer
    {
        private static readonly CultureInfo DefaultCulture = CultureInfo.GetCultureInfo("en-US");
        private static DefaultLocalizer localizer;

        private static CultureInfo CurrentCulture
        {
            get
            {
                // Read on every call, but GetLocalizer reads it only once, so the cached localizer
                // keeps the culture seen at first use.
                return OutlookContext.Current == null ? DefaultCulture : OutlookContext.Current.CurrentCulture;
            }
        }

        public static string Localize(Localizable localizable)
        {
            return Localize(localizable, null);
        }

        public static string Localize(Localizable localizable, params string[] args)
        {
            var result = GetLocalizer().Localize(localizable, args);
            // Languages are compared, not full cultures: with en-GB current, "en" equals "en", so
            // an empty result is returned as is.
            if (string.IsNullOrEmpty(result) && !DefaultCulture.TwoLetterISOLanguageName.Equals(CurrentCulture.TwoLetterISOLanguageName))
            {
                var defaultLocalizer = new DefaultLocalizer(GetLocalizationResourceProvider(), DefaultCulture);

                return defaultLocalizer.Localize(localizable, args);
            }

            return result;
        }

        private static DefaultLocalizer GetLocalizer()
        {
            if (localizer == null)
            {
                localizer = new DefaultLocalizer(GetLocalizationResourceProvider(), CurrentCulture);
            }

            return localizer;
        }

        private static ILocalizationResourceProvider GetLocalizationResourceProvider()
        {
            return OutlookContext.Current == null ? (ILocalizationResourceProvider)new EmptyLocalizationResourceProvider() : new DefaultLocalizationResourceProvider();
        }

        private class EmptyLocalizationResourceProvider : ILocalizationResourceProvider
        {
            public string GetLocalizationResource(string classKey, string resourceKey, CultureInfo culture)
            {
                return resourceKey;
            }
        }
    }
}
