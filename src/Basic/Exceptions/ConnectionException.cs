/*
 * Serializable ApplicationException subtype; each constructor passes its arguments straight to the
 * base.
 */
using System;
using System.Runtime.Serialization;

namespace Basic.Exceptions
{
    [Serializable]
    public class ConnectionException : ApplicationException
    {
        public ConnectionException(string message) : base(message) { }

        public ConnectionException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Restores state through the base when the exception is deserialized.
        /// </summary>
        protected ConnectionException(
		  SerializationInfo info,
		  StreamingContext context)
            : base(info, context)
        {
        }
    }
}
