/*
 * Regex that finds an Exchange legacy address starting with "/o=" and captures its trailing name.
 */
using System.Text.RegularExpressions;

namespace QuabeLio
{
    public static partial class Constants
    {
        /// <summary>
        /// ADDR captures the whole match; NAME captures the text after a "/cn=" segment and stops
        /// only at a NUL character.
        /// </summary>
        public static readonly Regex LegacyExchangeDistinguishedNameRegex = new Regex(@"(?<ADDR>/o=.*?(/cn=[^/]*)*/cn=(?<NAME>[^\u0000]*))", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
    }
}
