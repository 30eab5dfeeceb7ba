/*
 * Exception raised when writing a raw frame fails; WriteRawFrame wraps timeout, shared-memory and
 * serializer errors in it, keeping the cause as the inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace QuabeTec.DecodingServer.ClientSide.DecodingClient.RawFramesWriting
{
    [Serializable]
    [GardalorSerializable]
    internal class RawFrameWriterException : Exception
    {
        public RawFrameWriterException()
        {
        }

        public RawFrameWriterException(string message) : base(message)
        {
        }

        public RawFrameWriterException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data, as required for a [Serializable] exception.
        /// </summary>
        protected RawFrameWriterException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
