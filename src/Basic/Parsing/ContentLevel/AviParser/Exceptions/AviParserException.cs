/*
 * Abstract base for the AVI parser's exceptions, letting callers catch them all by one type, with
 * standard constructors passed to ApplicationException.
 */
using System;
using System.Runtime.Serialization;

namespace Basic.Parsing.ContentLevel.AviParser.Exceptions
{
    [Serializable]
    public abstract class AviParserException : ApplicationException
    {
        protected AviParserException()
        {
        }
        protected AviParserException(string message)
            : base(message)
        {
        }
        protected AviParserException(string message, Exception ex)
            : base(message, ex)
        {
        }
        /// <summary>
        /// Needed so serializable subclasses can rebuild state on deserialization.
        /// </summary>
        protected AviParserException(SerializationInfo info, StreamingContext contex)
            : base(info, contex)
        {
        }
    }
}
