/*
 * Plain Serializable ApplicationException subtype whose constructors forward to the base without
 * checks.
 */
using System;
using System.Runtime.Serialization;

namespace Basic.Exceptions
{
    [Serializable]
    public class EmptySequenceException : ApplicationException
    {
        public EmptySequenceException(string message) : base(message) { }

        public EmptySequenceException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Protected, so only deserialization and subclasses build it from SerializationInfo.
        /// </summary>
        protected EmptySequenceException(
		  SerializationInfo info,
		  StreamingContext context)
            : base(info, context)
        {
        }
    }
}
