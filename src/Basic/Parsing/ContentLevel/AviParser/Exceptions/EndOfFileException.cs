/*
 * Thrown by AviFile.SkipContent when the native seek reports end of file, with the usual message,
 * inner-exception and serialization constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Basic.Parsing.ContentLevel.AviParser.Exceptions
{
    [Serializable]
    public class EndOfFileException : AviParserException
    {
        public EndOfFileException()
        {
        }
        public EndOfFileException(string message)
            : base(message)
        {
        }
        public EndOfFileException(string message, Exception ex)
            : base(message, ex)
        {
        }
        protected EndOfFileException(SerializationInfo info, StreamingContext contex)
            : base(info, contex)
        {
        }
    }
}
