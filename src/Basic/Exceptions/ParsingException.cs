/*
 * Forwards message and inner exception to ApplicationException and adds nothing else.
 */
using System;
using System.Runtime.Serialization;

namespace Basic.Exceptions
{
    [Serializable]
    public class ParsingException : ApplicationException
    {
        public ParsingException(string message) : base(message) { }

        public ParsingException(string message, System.Exception inner) : base(message, inner) { }

        /// <summary>
        /// Lets the formatter rebuild the exception from SerializationInfo.
        /// </summary>
        protected ParsingException(
		  SerializationInfo info,
		  StreamingContext context)
            : base(info, context)
        {
        }
    }
}
