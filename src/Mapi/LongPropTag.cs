using System;

namespace QuabeLio.Mapi
{
	/// <summary>
	/// Represents a MAPI property tag that holds 32-bit integers as <see cref="long"/> values.
	/// </summary>
	public class LongPropTag : SPropValuePropTag<long>
	{
		internal LongPropTag(string propTagSchema)
			: base(propTagSchema)
		{
			// The schema must end in the 0003 type code; the comparison ignores case.
			if (!propTagSchema.EndsWith("0003", StringComparison.InvariantCultureIgnoreCase))
			{
				throw new ArgumentException("Invalid property schema: String8 properties must end with '0003'");
			}
		}

		internal override long ConvertRawValue(MapiHelper.SPropValue value)
		{
			// Reading the value as uint keeps the result non-negative; for example raw -1 becomes
			// 4294967295.
			return (uint)value.Value;
		}
	}

}
