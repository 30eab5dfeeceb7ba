/*
 * Internal Exception subtype with only a message constructor and no serialization constructor.
 */
using System;

namespace Basic.Exceptions
{
    [Serializable]
    class StreamFormatException : Exception
    {
        public StreamFormatException(string message) : base(message) { }
    }
}
