using System.Globalization;

namespace Tallerel.Localization
{
    /// <summary>
    /// Turns Localizables into text in one culture through a resource provider.
    /// </summary>
    public class DefaultLocalizer
    {
        private readonly ILocalizationResourceProvider _provider;
        private readonly CultureInfo _culture;

        public DefaultLocalizer(ILocalizationResourceProvider provider, CultureInfo culture)
        {
            _provider = provider;
            _culture = culture;
        }

        /// <summary>
        /// The provider's text, formatted with args when any are given (args may be null). A null
        /// or empty text is returned as it is.
        /// </summary>
        public string Localize(Localizable localizable, params string[] args)
        {
            var text = _provider.GetLocalizationResource(localizable.ClassKey, localizable.ResourceKey, _culture);
            if (string.IsNullOrEmpty(text))
                return text;

            if (args != null && args.Length > 0)
                text = string.Format(_culture, text, args);

            if (localizable.IsUncapitalized)
                text = _culture.TextInfo.ToLower(text[0]) + text.Substring(1);

            return text;
        }
    }
}
