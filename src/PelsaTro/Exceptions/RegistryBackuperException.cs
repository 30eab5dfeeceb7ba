/*
 * Serializable exception type with the four usual constructors, each passing straight to
 * Exception. It adds no members of its own, and the protected constructor handles deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace PelsaTro.Exceptions
{
    [Serializable]
    class RegistryBackuperException : Exception
    {
        public RegistryBackuperException()
        {
        }

        public RegistryBackuperException(string message) : base(message)
        {
        }

        public RegistryBackuperException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected RegistryBackuperException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
