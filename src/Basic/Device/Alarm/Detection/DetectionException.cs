/*
 * Exception type for detection failures, serializable through the protected constructor that the
 * runtime uses when deserializing.
 */
using System;
using System.Runtime.Serialization;

namespace Basic.Device.Alarm.Detection
{
    [Serializable]
    public class DetectionException : ApplicationException
    {
        public DetectionException(string message)
            : base(message)
        { }

        public DetectionException(string message, Exception inner)
            : base(message, inner)
        { }

        protected DetectionException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
