/*
 * Checks, after the base constructor runs, that a binary tag schema ends with 0102 in any letter
 * case, and copies a native binary value into a BinaryPropertyValue.
 */
using System;
using System.Runtime.InteropServices;

namespace QuabeLio.Mapi
{
	/// <summary>
	/// Represents a MAPI property tag that can hold binary values.
	/// </summary>
	public class BinaryPropTag : PropTag<BinaryPropertyValue>
	{
		public BinaryPropTag(string propTagSchema)
			: base(propTagSchema)
		{
			if (!propTagSchema.EndsWith("0102", StringComparison.InvariantCultureIgnoreCase))
			{
				throw new ArgumentException("Invalid property schema: Binary properties must end with '0102'");
			}
		}

		internal BinaryPropertyValue ConvertRawValue(MapiHelper.SPropBinaryValue value)
		{
			var rawBytes = new byte[value.cb];
			// A zero count skips Marshal.Copy and yields an empty array.
			if (value.cb > 0)
			{
				Marshal.Copy(value.ptr, rawBytes, 0, (int)value.cb);
			}
			return new BinaryPropertyValue(rawBytes);
		}
	}
}
