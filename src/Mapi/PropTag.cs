/*
 * Models MAPI property tags as typed objects built from proptag schema strings, whose last eight
 * hex digits are the tag. Each tag class checks its type digits and converts the raw SPropValue
 * read by MapiHelper into a managed value. CreateFrom goes the other way, turning a numeric tag
 * resolved at run time into the matching tag class by its type bits.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace QuabeLio.Mapi
{
    public abstract class PropTag
    {
        #region Property Tag Definitions

        public static readonly BinaryPropTag PR_STORE_ENTRYID = new BinaryPropTag("http://schemas.microsoft.com/mapi/proptag/0x0FFB0102");
        public static readonly BinaryPropTag PR_PARENT_ENTRYID = new BinaryPropTag("http://schemas.microsoft.com/mapi/proptag/0x0E090102");
        public static readonly BinaryPropTag PR_LAST_MODIFIER_ENTRYID = new BinaryPropTag("http://schemas.microsoft.com/mapi/proptag/0x3FFB0102");
        public static readonly BinaryPropTag PR_LAST_MODIFIER_SID = new BinaryPropTag("http://schemas.microsoft.com/mapi/proptag/0x0E590102");
        public static readonly LongPropTag PR_ACCESS = new LongPropTag("http://schemas.microsoft.com/mapi/proptag/0x0FF40003");

        public static readonly String8PropTag PR_LAST_MODIFIER_NAME = new String8PropTag("http://schemas.microsoft.com/mapi/proptag/0x3FFA001E");
        public static readonly String8PropTag PR_SENDER_EMAIL_ADDRESS = new String8PropTag("http://schemas.microsoft.com/mapi/proptag/0x0C1F001E");

        public static readonly SysTimePropTag PR_LAST_MODIFICATION_TIME = new SysTimePropTag("http://schemas.microsoft.com/mapi/proptag/0x30080040");
        public static readonly SysTimePropTag PR_START_DATE = new SysTimePropTag("http://schemas.microsoft.com/mapi/proptag/0x00600040");

        public static readonly BinaryPropTag PR_MDB_PROVIDER = new BinaryPropTag("http://schemas.microsoft.com/mapi/proptag/0x34140102");

        public static readonly String8PropTag PR_GIVEN_NAME = new String8PropTag("http://schemas.microsoft.com/mapi/proptag/0x3A06001E");
        public static readonly String8PropTag PR_SURNAME = new String8PropTag("http://schemas.microsoft.com/mapi/proptag/0x3A11001E");
        public static readonly String8PropTag PR_COMPANY_NAME = new String8PropTag("http://schemas.microsoft.com/mapi/proptag/0x3A16001E");
        public static readonly String8PropTag PR_SMTP_ADDRESS = new String8PropTag("http://schemas.microsoft.com/mapi/proptag/0x39FE001E");
        public static readonly String8PropTag PR_PROFILE_NAME = new String8PropTag("http://schemas.microsoft.com/mapi/proptag/0x3D12001E");

        #endregion

        private const string MapiPropTagNamespace = "http://schemas.microsoft.com/mapi/proptag/";

        protected PropTag(string propTagSchema)
        {
            // Every tag, predefined or from CreateFrom, must start with the proptag namespace;
            // subclasses then check the type suffix.
            if (!propTagSchema.StartsWith(MapiPropTagNamespace))
            {
                throw new ArgumentException("The schema does represent a MAPI property tag");
            }

            Schema = propTagSchema;
        }

        public string Schema { get; private set; }

        /// <summary>
        /// Parses the hex after the last slash, e.g. ".../0x0FF40003" gives 0x0FF40003, whose low
        /// 16 bits 0x0003 are PT_LONG; the string is parsed again on every read.
        /// </summary>
        public uint PropertyCode { get { return (uint)Convert.ToInt64(Schema.Substring(Schema.LastIndexOf("/") + 1), 16); } }

        public static PropTag CreateFrom(uint propertyCode)
        {
            // The tag is padded to eight hex digits, so the last four are always the type bits:
            // 0x80010040 becomes "0x80010040", its suffix is "0040", and the result is a
            // SysTimePropTag.
            var uriValue = MapiPropTagNamespace + '/' + ConvertToHexString(propertyCode);
            var tag = uriValue.Substring(uriValue.Length - 4);
            // Convert.ToString writes lowercase hex, so a suffix such as "001e" is upper-cased
            // before matching.
            switch (tag.ToUpper())
            {
                case "0102":
                    return new BinaryPropTag(uriValue);
                case "001E":
                    return new String8PropTag(uriValue);
                case "0003":
                    return new LongPropTag(uriValue);
                case "0040":
                    return new SysTimePropTag(uriValue);
                default:
                    throw new NotSupportedException("Property is currently not supported");
            }
        }

        private static string ConvertToHexString(uint value)
        {
            var stringBuilder = new StringBuilder("0x");
            stringBuilder.Append(Convert.ToString(value, 16).PadLeft(8, '0'));

            return stringBuilder.ToString();
        }
    }

    public class String8PropTag : SPropValuePropTag<string>
    {
        internal String8PropTag(string propTagSchema) : base(propTagSchema)
        {
            if (!propTagSchema.EndsWith("001E", StringComparison.InvariantCultureIgnoreCase))
            {
                throw new ArgumentException("Invalid property schema: String8 properties must end with '001E'");
            }
        }

        /// <summary>
        /// Value holds a pointer to an ANSI string inside the MAPI buffer, so this must run before
        /// that buffer is freed; a zero Value, as for a missing property, gives null.
        /// </summary>
        internal override string ConvertRawValue(MapiHelper.SPropValue value)
        {
            return Marshal.PtrToStringAnsi(new IntPtr(value.Value));
        }
    }

    /// <summary>
    /// Carries only the managed result type; SPropValuePropTag adds the conversion.
    /// </summary>
    public abstract class PropTag<TReturn> : PropTag
    {
        protected PropTag(string propTagSchema)
            : base(propTagSchema)
        {
        }
    }

    public abstract class SPropValuePropTag<TReturn> : PropTag<TReturn>
    {
        protected SPropValuePropTag(string propTagSchema) : base(propTagSchema)
        {
        }

        /// <summary>
        /// MapiHelper.GetRawProperty calls this with the copied struct, or with a default struct
        /// whose Value is 0 when the property could not be read.
        /// </summary>
        internal abstract TReturn ConvertRawValue(MapiHelper.SPropValue value);
    }
}
