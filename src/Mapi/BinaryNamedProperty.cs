namespace QuabeLio.Mapi
{
	/// <summary>
	/// Represents a binary named property.
	/// </summary>
	public class BinaryNamedProperty : NamedProperty<BinaryPropTag>
	{
		#region Ctors
		public BinaryNamedProperty(int propertyName, PropertySet propertySet)
			: base(propertyName, propertySet)
		{
		}
		#endregion

		#region NamedProperty{BinaryPropTag} abstract method implementations
		/// <summary>
		/// PT_BINARY is 0x0102, the binary type in the low word of a property tag, matching
		/// BinaryPropTag's "0102" suffix.
		/// </summary>
		public override uint PropType
		{
			get
			{
				return MapiHelper.PT_BINARY;
			}
		}
		#endregion
	}
}
