/*
 * Exception type offering empty, message and message-with-inner-exception constructors. A
 * protected constructor taking SerializationInfo and StreamingContext lets instances of this
 * [Serializable] type be restored by runtime deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace QuabeTec.DecodingServer.Common.Serializing
{
    [Serializable]
    [GardalorSerializable]
    class DecodedFrameSerializerException : Exception
    {
        public DecodedFrameSerializerException()
        {
        }

        public DecodedFrameSerializerException(string message) : base(message)
        {
        }

        public DecodedFrameSerializerException(string message, Exception inner) : base(message, inner)
        {
        }

        protected DecodedFrameSerializerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
