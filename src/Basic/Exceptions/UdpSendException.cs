/*
 * Internal type that derives from Exception rather than ApplicationException; its constructors,
 * including the deserialization one, only forward to the base.
 */
using System;
using System.Runtime.Serialization;

namespace Basic.Exceptions
{
    [Serializable]
    class UdpSendException : Exception
    {
        public UdpSendException(string message) : base(message) { }

        public UdpSendException(string message, Exception inner) : base(message, inner) { }

        protected UdpSendException(
		  SerializationInfo info,
		  StreamingContext context)
            : base(info, context)
        {
        }
    }
}
