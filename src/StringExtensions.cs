using System.Text;

namespace QuabeLio
{
    /// <summary>
    /// Text helpers of the add-in.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// The first maxLength characters, or the whole string when it is not longer.
        /// </summary>
        public static string Truncate(this string value, int maxLength)
        {
            return value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }

        /// <summary>
        /// The bytes of value in the given encoding, as upper-case hex digits, two per byte.
        /// </summary>
        public static string ToHex(this string value, Encoding encoding)
        {
            var hex = new StringBuilder();
            foreach (var b in encoding.GetBytes(value))
            {
                hex.Append(b.ToString("X2"));
            }
            return hex.ToString();
        }
    }
}
