/*
 * ApplicationException subtype with no members of its own, marked Serializable; its constructors
 * only forward message and inner exception to the base.
 */
using System;
using System.Runtime.Serialization;

namespace Basic.Exceptions
{
    [Serializable]
    public class CgiCommandExecutorException : ApplicationException
    {
        public CgiCommandExecutorException(string message) : base(message) { }

        public CgiCommandExecutorException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Used by deserialization.
        /// </summary>
        protected CgiCommandExecutorException(
		  SerializationInfo info,
		  StreamingContext context)
            : base(info, context)
        {
        }
    }
}
