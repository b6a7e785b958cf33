/*
 * Named MAPI property sets, each tied by an attribute to its namespace GUID.
 */
using QuabeLio.Descriptors;

namespace QuabeLio.Mapi
{
    public enum PropertySet
    {
        [PropertySetNamespace("00062002-0000-0000-C000-000000000046")]
        Appointment,
        [PropertySetNamespace("00062003-0000-0000-C000-000000000046")] 
        Task,
        [PropertySetNamespace("00062004-0000-0000-C000-000000000046")] 
        Address,
        [PropertySetNamespace("00062008-0000-0000-C000-000000000046")]
        Common,
        /// <summary>
        /// This namespace GUID does not follow the shared suffix pattern of the others, so check it
        /// before reusing the format.
        /// </summary>
        [PropertySetNamespace( "6ED8DA90-450B-101B-98DA-00AA003F1305")]
        Meeting,
        [PropertySetNamespace("0006200A-0000-0000-C000-000000000046")]
        Log,
        [PropertySetNamespace("00020329-0000-0000-C000-000000000046")]
        PublicStrings,

        [PropertySetNamespace("00020386-0000-0000-C000-000000000046")]
        InternetHeaders,
    }
}
