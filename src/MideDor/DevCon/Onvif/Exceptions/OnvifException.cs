/*
 * Exception type for ONVIF errors with message, inner-exception and serialization constructors;
 * the protected one lets serialized instances be rebuilt.
 */
using System;
using System.Runtime.Serialization;

namespace MideDor.DevCon.Onvif.Exceptions
{
    [Serializable]
    public class OnvifException : ApplicationException
    {
        public OnvifException(string message)
            : base(message)
        {
        }

        public OnvifException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected OnvifException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
