/*
 * Internal exception that AviFile.SkipContent throws when the native seek rejects the requested
 * time; only the standard exception constructors are defined.
 */
using System;
using System.Runtime.Serialization;

namespace Basic.Parsing.ContentLevel.AviParser.Exceptions
{
    [Serializable]
    internal class WrongSearchTimeException : AviParserException
    {
        public WrongSearchTimeException()
        {
        }
        public WrongSearchTimeException(string message)
            : base(message)
        {
        }
        public WrongSearchTimeException(string message, Exception ex)
            : base(message, ex)
        {
        }
        protected WrongSearchTimeException(SerializationInfo info, StreamingContext contex)
            : base(info, contex)
        {
        }
    }
}
