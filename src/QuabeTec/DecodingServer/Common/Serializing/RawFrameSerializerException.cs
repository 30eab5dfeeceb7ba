/*
 * Thrown by RawFrameSerializer for malformed lengths, unknown frame formats and too-small output
 * buffers, and used there to wrap InvalidDataException. It has the standard constructors,
 * including the protected one for deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace QuabeTec.DecodingServer.Common.Serializing
{
    [Serializable]
    [GardalorSerializable]
    internal class RawFrameSerializerException : Exception
    {
        public RawFrameSerializerException()
        {
        }

        public RawFrameSerializerException(string message) : base(message)
        {
        }

        public RawFrameSerializerException(string message, Exception inner) : base(message, inner)
        {
        }

        protected RawFrameSerializerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
