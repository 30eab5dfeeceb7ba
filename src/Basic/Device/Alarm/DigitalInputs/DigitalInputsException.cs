/*
 * Exception type for digital-input failures, with message, inner-exception and serialization
 * constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Basic.Device.Alarm.DigitalInputs
{
    [Serializable]
    public class DigitalInputsException : ApplicationException
    {
        public DigitalInputsException(String message) : base(message)
        {
        }

        public DigitalInputsException(String message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Deserialization constructor that lets the [Serializable] exception be rebuilt from
        /// serialized data.
        /// </summary>
        protected DigitalInputsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
