/*
 * Carries only a message and an optional inner exception, both forwarded unchanged to
 * ApplicationException.
 */
using System;
using System.Runtime.Serialization;

namespace Basic.Exceptions
{
    [Serializable]
    public class ChangeIpException : ApplicationException
    {
        public ChangeIpException(string message) : base(message) { }

        public ChangeIpException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Serialization constructor that rebuilds the exception from SerializationInfo.
        /// </summary>
        protected ChangeIpException(
		  SerializationInfo info,
		  StreamingContext context)
            : base(info, context)
        {
        }
    }
}
