/*
 * Exception used when linking to the signal server, connecting to it or closing its connection
 * fails; each constructor passes its message, inner cause or serialization data to
 * GardalorException, the protected one serving deserialization.
 */
using System;
using System.Runtime.Serialization;
using Gardalor;

namespace CloudIntegration.PeerToPeer.SignalServerIntegration.Exceptions
{
    [Serializable]
    [GardalorSerializable]
    public class SignalServerConnectionException : GardalorException
    {
        public SignalServerConnectionException()
        {
        }

        public SignalServerConnectionException(string message) : base(message)
        {
        }

        public SignalServerConnectionException(string message, Exception inner) : base(message, inner)
        {
        }

        protected SignalServerConnectionException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}
