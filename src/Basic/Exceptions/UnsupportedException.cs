/*
 * ApplicationException subtype that only forwards its constructor arguments; it is Serializable
 * and has a protected SerializationInfo constructor for deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Basic.Exceptions
{
    [Serializable]
    public class UnsupportedException : ApplicationException
    {
        public UnsupportedException(string message) : base(message) { }

        public UnsupportedException(string message, System.Exception inner) : base(message, inner) { }

        protected UnsupportedException(
		  SerializationInfo info,
		  StreamingContext context)
            : base(info, context)
        {
        }
    }
}
