/*
 * Serializable ApplicationException subtype with pass-through constructors: message only, message
 * with inner exception, and a protected one for deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Basic.Exceptions
{
    [Serializable]
    public class ProtocolValidationException : ApplicationException
    {
        public ProtocolValidationException(string message) : base(message) { }

        public ProtocolValidationException(string message, Exception inner) : base(message, inner) { }

        protected ProtocolValidationException(
		  SerializationInfo info,
		  StreamingContext context)
            : base(info, context)
        {
        }
    }
}
