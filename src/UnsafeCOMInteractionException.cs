/*
 * Serializable exception type that carries only a message.
 */
using System;

namespace QuabeLio
{
    [Serializable]
    public class UnsafeCOMInteractionException : Exception
    {
        public UnsafeCOMInteractionException(string message) : base(message) {}
    }
}
