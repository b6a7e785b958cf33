namespace System
{
    /// <summary>
    /// Name and number of an enum value.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// The member name, or null when the value has no member of its own.
        /// </summary>
        public static string GetName(this Enum value)
        {
            return Enum.GetName(value.GetType(), value);
        }

        public static int IntValue(this Enum value)
        {
            return Convert.ToInt32(value);
        }
    }
}
