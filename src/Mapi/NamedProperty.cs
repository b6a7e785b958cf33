/*
 * Describes a MAPI named property by its numeric id and property set. Each subclass supplies the
 * property type that MapiHelper joins onto the id it resolves. The generic form ties a named
 * property to the tag class that the lookup must produce.
 */
using System;

namespace QuabeLio.Mapi
{
    public abstract class NamedProperty
    {
        #region Named Property Definitions

        /// <summary>
        /// The ids below are numeric names within their set; MapiHelper resolves only the Meeting
        /// and Appointment sets for appointments.
        /// </summary>
        public static readonly BinaryNamedProperty PidLidGlobalObjectId = new BinaryNamedProperty(0x3, PropertySet.Meeting);
        public static readonly BinaryNamedProperty PidLidCleanGlobalObjectId = new BinaryNamedProperty(0x23, PropertySet.Meeting);
        public static readonly SysTimeNamedProperty PidLidAppointmentStartWhole = new SysTimeNamedProperty(0x820D, PropertySet.Appointment);
        public static readonly BinaryNamedProperty PidLidAppointmentRecur = new BinaryNamedProperty(0x8216, PropertySet.Appointment);
        public static readonly SysTimeNamedProperty ExceptionReplaceTime = new SysTimeNamedProperty(0x8228, PropertySet.Appointment);
        public static readonly LongNamedProperty PidLidAppointmentSequence = new LongNamedProperty(0x8201, PropertySet.Appointment);

        #endregion

        /// <summary>
        /// Becomes the low 16 bits of the final tag, for example PT_SYSTIME for a time property.
        /// </summary>
        public abstract uint PropType { get; }

        public Int32 PropertyName { get; private set; }
        public PropertySet PropertySet { get; private set; }

        protected NamedProperty(Int32 propertyName, PropertySet propertySet)
        {
            PropertyName = propertyName;
            PropertySet = propertySet;
        }
    }

    public abstract class NamedProperty<T> : NamedProperty where T : PropTag
    {
        protected NamedProperty(Int32 propertyName, PropertySet propertySet) : base(propertyName, propertySet)
        {
        }
    }
}
