/*
 * Wraps a binary property's bytes, replacing null with an empty array, and recomputes HexString
 * and, from it, DecodedString on each read.
 */
using Tallerel.Utils;

namespace QuabeLio.Mapi
{
	public class BinaryPropertyValue
	{
		#region Properties
		public byte[] RawValue { get; private set; }

		public string HexString
		{
			get
			{
				return StringUtils.ConvertFromBytes(RawValue);
			}
		}

		public string DecodedString
		{
			get
			{
				return StringUtils.ConvertFromHexString(HexString);
			}
		}
		#endregion

		public BinaryPropertyValue(byte[] value)
		{
			RawValue = value ?? new byte[] { };
		}
	}

}
