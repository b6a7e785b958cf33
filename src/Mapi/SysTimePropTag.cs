/*
 * A time-valued tag whose raw value is a FILETIME, converted to a UTC DateTime.
 */
using System;

namespace QuabeLio.Mapi
{
    public class SysTimePropTag : SPropValuePropTag<DateTime>
    {
        internal SysTimePropTag(string propTagSchema) : base(propTagSchema)
        {
            if (!propTagSchema.EndsWith("0040", StringComparison.InvariantCultureIgnoreCase))
            {
                throw new ArgumentException("Invalid property schema: SysTime properties must end with '0040'");
            }
        }

        internal override DateTime ConvertRawValue(MapiHelper.SPropValue value)
        {
            try
            {
                // A zero Value from a missing property becomes the FILETIME epoch, not
                // default(DateTime); only values that FromFileTimeUtc rejects, such as negatives,
                // fall back to default.
                return DateTime.FromFileTimeUtc(value.Value);
            }
            catch(ArgumentOutOfRangeException)
            {
                return default(DateTime);
            }
        }
    }
}
