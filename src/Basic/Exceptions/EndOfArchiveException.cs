/*
 * ApplicationException subtype holding only the base message and inner exception; it is
 * Serializable and has the matching protected constructor for deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Basic.Exceptions
{
    [Serializable]
    public class EndOfArchiveException : ApplicationException
    {
        public EndOfArchiveException(string message) : base(message) { }

        public EndOfArchiveException(string message, System.Exception inner) : base(message, inner) { }

        protected EndOfArchiveException(
		  SerializationInfo info,
		  StreamingContext context)
            : base(info, context)
        {
        }
    }
}
