/*
 * Adds no data or behavior to ApplicationException: the message and inner-exception constructors
 * pass through, and the protected constructor supports deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Basic.Exceptions
{
    [Serializable]
    public class DataSizeOutOfRangeException : ApplicationException
    {
        public DataSizeOutOfRangeException(string message) : base(message) { }

        public DataSizeOutOfRangeException(string message, Exception inner) : base(message, inner) { }

        protected DataSizeOutOfRangeException(
		  SerializationInfo info,
		  StreamingContext context)
            : base(info, context)
        {
        }
    }
}
