namespace QuabeLio.Mapi
{
	/// <summary>
	/// Represents a 32-bit integer named property.
	/// </summary>
	public class LongNamedProperty : NamedProperty<LongPropTag>
	{
		#region Ctors
		public LongNamedProperty(int propertyName, PropertySet propertySet)
			: base(propertyName, propertySet)
		{
		}
		#endregion

		#region NamedProperty{LongPropTag} abstract method implementations
		/// <summary>
		/// PT_LONG is 0x0003, the 32-bit integer type, matching LongPropTag's "0003" suffix.
		/// </summary>
		public override uint PropType
		{
			get
			{
				return MapiHelper.PT_LONG;
			}
		}
		#endregion
	}
}
