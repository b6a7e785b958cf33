/*
 * Creates a separate Cookie holding the thirteen property values read from the source, so later
 * edits to the copy's Value or Expires leave the original unchanged; a null source throws
 * NullReferenceException on the first read.
 */
using System;

namespace System.Net
{
    public static class CookieExtensions
    {
        public static Cookie Copy(this Cookie cookie)
        {
            return new Cookie
            {
                Comment = cookie.Comment,
                CommentUri = cookie.CommentUri,
                Discard = cookie.Discard,
                Domain = cookie.Domain,
                Expired = cookie.Expired,
                Expires = cookie.Expires,
                HttpOnly = cookie.HttpOnly,
                Name = cookie.Name,
                Path = cookie.Path,
                Port = cookie.Port,
                Secure = cookie.Secure,
                Value = cookie.Value,
                Version = cookie.Version
            };
        }
    }
}
