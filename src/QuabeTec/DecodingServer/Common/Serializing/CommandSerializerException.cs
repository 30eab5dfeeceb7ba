/*
 * Exception type with the usual empty, message and message-plus-inner constructors. A protected
 * SerializationInfo constructor lets the [Serializable] type be rebuilt when it is deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace QuabeTec.DecodingServer.Common.Serializing
{
    [Serializable]
    [GardalorSerializable]
    class CommandSerializerException : Exception
    {
        public CommandSerializerException()
        {
        }

        public CommandSerializerException(string message) : base(message)
        {
        }

        public CommandSerializerException(string message, Exception inner) : base(message, inner)
        {
        }

        protected CommandSerializerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
