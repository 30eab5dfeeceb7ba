/*
 * Exception type for digital-output controller failures, with message, inner-exception and
 * serialization constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Basic.Device.Alarm.DigitalOutputs
{
    [Serializable]
    public class DigitalOutputsControllerException : ApplicationException
    {
        public DigitalOutputsControllerException(String message) : base(message)
        {
        }

        public DigitalOutputsControllerException(String message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Deserialization constructor that lets the [Serializable] exception be rebuilt from
        /// serialized data.
        /// </summary>
        protected DigitalOutputsControllerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
