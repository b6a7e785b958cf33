/*
 * Authentication modes and response codes with explicit numeric values; only the authentication
 * mode is marked serializable.
 */
using System;

namespace Tallerel.Interchange
{
    [Serializable]
    public enum AuthenticationMode
    {
        None = 0,
        Forms = 1,
        Windows = 2,
        SAML2 = 3,
    }

    public enum OutlookResponseCode
    {
        OK = -200,
        UnknownError = -500,
        DuplicateMeetingError = -510,
        DeletedOccurrence = -511,
        NotFound = -1

    }


  
}
