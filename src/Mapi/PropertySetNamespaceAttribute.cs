/*
 * Holds the namespace GUID string that MapiHelper reads by reflection from PropertySet members.
 */
using System;

namespace QuabeLio.Mapi
{
    public class PropertySetNamespaceAttribute : Attribute
    {
        public string NameSpaceId { get; set; }
        public PropertySetNamespaceAttribute(string nameSpaceId) { NameSpaceId = nameSpaceId; }
    }
}
