using System.Linq;

namespace System
{
    /// <summary>
    /// Text helpers.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Puts the given number of spaces before every line.
        /// </summary>
        public static string Indent(this string value, int spaces)
        {
            var indentation = new string(' ', spaces);
            var lines = value.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            return string.Join(Environment.NewLine, lines.Select(line => indentation + line));
        }

        /// <summary>
        /// Reads each pair of hex digits as one byte and turns each byte into the character with
        /// that code, e.g. "41420043" gives "AB\0C".
        /// </summary>
        public static string ConvertFromHexString(this string hex)
        {
            var chars = new char[hex.Length / 2];
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return new string(chars);
        }
    }
}
