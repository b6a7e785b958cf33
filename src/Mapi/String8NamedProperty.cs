/*
 * A named property whose resolved tag gets PT_STRING8 as its type bits.
 */
namespace QuabeLio.Mapi
{
    public class String8NamedProperty : NamedProperty<String8PropTag>
    {
        public String8NamedProperty(int propertyName, PropertySet propertySet)
            : base(propertyName, propertySet)
        {
        }

        public override uint PropType { get { return MapiHelper.PT_STRING8; } }
    }
}
