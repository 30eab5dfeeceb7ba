/*
 * Exception raised for HLS packaging and serving errors. It derives from GardalorException and
 * offers the usual constructor set, including the serialization constructor.
 */
using System;
using System.Runtime.Serialization;

namespace SymeZo.Hls
{
    [Serializable]
    class HlsException : Gardalor.GardalorException
    {
        public HlsException()
            : base()
        {
        }

        public HlsException(string message)
            : base(message)
        {
        }

        public HlsException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected HlsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
