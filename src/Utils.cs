using System;
using System.Text.RegularExpressions;

using QuabeLio;

namespace QuabeLio
{
	public static class Utils
	{
        /// <summary>
        /// Two hex digits for the single zero byte that ends the name in an entry ID.
        /// </summary>
        private const string NullTerminatorCharacterInHex = "00";

        public static readonly int AssumedPreambleLength = 56;

        /// <summary>
        /// Hex representation of the constant entry ID preamble
        /// </summary>
        private static string _userEntryIdPreamble;

        public static string UserEntryIDPreamble
        {
            get => _userEntryIdPreamble;
            set => _userEntryIdPreamble = value;
        }

        static Utils()
        {
            // Hex entry ID prefix placed before the encoded distinguished name; it is 56 hex
            // characters, matching AssumedPreambleLength.
            UserEntryIDPreamble = "00000000DCA740C8C042101AB4B908002B2FE1820100000000000000";
        }

		// Extracts a legacy Exchange distinguished name such as
		// /o=ExampleOrg/ou=FIRST ADMINISTRATIVE GROUP/cn=Recipients/cn=SAMPLE-LIST
		// from the given store entry ID.
		public static string ParseLegacyExchangeDistinguishedNameFromStoreEntryId(string storeEntryId)
		{
			// If there is no match, the ADDR group value is an empty string, not null.
			Match match = Constants.LegacyExchangeDistinguishedNameRegex.Match(storeEntryId);

			return match.Groups["ADDR"].Value;
		}

        // Parses the distinguished name directly from the entry ID bytes.
        public static string ParseLegacyExchangeDistinguishedNameFromEntryId(byte[] entryId)
        {
            if (entryId == null)
            {
                throw new ArgumentNullException(nameof(entryId));
            }

            // we can fast-forward here because a null has to appear between the UID and the string
            // so, we parse by finding the first 0 byte from the end of the entry ID and taking the string from one spot after it
            for (int index = entryId.Length - 2; index >= 0; --index)
            {
                if (entryId[index] != 0)
                {
                    continue;
                }
                int nullPos = index;

                // For example, with length 10 and the null at index 3, this reads bytes 4 through
                // 8 and drops the final terminator.
                return System.Text.Encoding.ASCII.GetString(entryId, nullPos + 1, entryId.Length - (nullPos + 2));
            }

            // Returned when no null precedes the terminator, i.e. no separator between the prefix
            // and the name.
            return string.Empty;
        }

        public static bool IsLegacyExchangeDistinguishedName(string distinguishedName)
        {
            return Constants.LegacyExchangeDistinguishedNameRegex.IsMatch(distinguishedName);
        }

        /// <summary>
        /// Reverse of the byte parsing: preamble hex, then the name in the thread culture's ANSI
        /// code page as hex, then "00". The result depends on the current culture.
        /// </summary>
        public static string ConvertLegacyExchangeDistinguishedNameToEntryID(string dn)
        {
            System.Text.StringBuilder strRet = new System.Text.StringBuilder();

            strRet.Append(UserEntryIDPreamble);
            strRet.Append(StringExtensions.ToHex(dn, System.Text.Encoding.GetEncoding(System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ANSICodePage)));
            strRet.Append(NullTerminatorCharacterInHex);

            return strRet.ToString();
        }


	}
}
