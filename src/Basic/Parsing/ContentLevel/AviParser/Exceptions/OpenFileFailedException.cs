/*
 * Thrown by every AviFile.Open overload, and by its file info read, when the native library
 * returns a non-success status; only the standard exception constructors are defined.
 */
using System;
using System.Runtime.Serialization;

namespace Basic.Parsing.ContentLevel.AviParser.Exceptions
{
    [Serializable]
    public class OpenFileFailedException : AviParserException
    {
        public OpenFileFailedException()
        {
        }
        public OpenFileFailedException(string message)
            : base(message)
        {
        }
        public OpenFileFailedException(string message, Exception ex)
            : base(message, ex)
        {
        }
        protected OpenFileFailedException(SerializationInfo info, StreamingContext contex)
            : base(info, contex)
        {
        }
    }
}
