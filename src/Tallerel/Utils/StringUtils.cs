using System;
using System.Text;

namespace Tallerel.Utils
{
    /// <summary>
    /// Converts binary values to hexadecimal text and back.
    /// </summary>
    public static class StringUtils
    {
        /// <summary>
        /// Writes each byte, in order, as two upper-case hex digits: { 0x54, 0x0A } gives "540A".
        /// </summary>
        public static string ConvertFromBytes(byte[] bytes)
        {
            var builder = new StringBuilder(bytes.Length * 2);
            foreach (var b in bytes)
            {
                builder.Append(b.ToString("X2"));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Reads the text as hex-coded bytes and turns each byte into the character of that code:
        /// "41420A" gives "AB\n".
        /// </summary>
        public static string ConvertFromHexString(string hex)
        {
            var builder = new StringBuilder(hex.Length / 2);
            for (int i = 0; i + 1 < hex.Length; i += 2)
            {
                builder.Append((char)Convert.ToByte(hex.Substring(i, 2), 16));
            }
            return builder.ToString();
        }
    }
}
