/*
 * Internal exception that AviFile.SkipContent throws when the native keyframe seek reports
 * failure; it adds nothing beyond the base constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Basic.Parsing.ContentLevel.AviParser.Exceptions
{
    [Serializable]
    internal class SeekingFailedException : AviParserException
    {
        public SeekingFailedException()
        {
        }
        public SeekingFailedException(string message)
            : base(message)
        {
        }
        public SeekingFailedException(string message, Exception ex)
            : base(message, ex)
        {
        }
        protected SeekingFailedException(SerializationInfo info, StreamingContext contex)
            : base(info, contex)
        {
        }
    }
}
