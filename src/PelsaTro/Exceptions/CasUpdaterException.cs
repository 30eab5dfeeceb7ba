/*
 * Serializable exception type with the four usual constructors, each passing straight to
 * Exception. It adds no members of its own, and the protected constructor handles deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace PelsaTro.Exceptions
{
    [Serializable]
    class CasUpdaterException : Exception
    {
        public CasUpdaterException()
        {
        }

        public CasUpdaterException(string message)
            : base(message)
        {
        }

        public CasUpdaterException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected CasUpdaterException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
