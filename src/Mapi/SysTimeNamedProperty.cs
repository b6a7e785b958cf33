/*
 * A named property whose resolved tag gets PT_SYSTIME type bits, yielding a SysTimePropTag.
 */
using System;

namespace QuabeLio.Mapi
{
    public class SysTimeNamedProperty : NamedProperty<SysTimePropTag>
    {
        public SysTimeNamedProperty(Int32 propertyName, PropertySet propertySet)
            : base(propertyName, propertySet)
        {
        }
        public override uint PropType { get { return MapiHelper.PT_SYSTIME; } }
    }
}
