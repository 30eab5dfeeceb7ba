/*
 * Defines an exception derived from GardalorException whose four constructors forward to the base
 * unchanged: empty, with a message, with a message and inner exception, and from serialization
 * data.
 */
using System;
using System.Runtime.Serialization;
using Gardalor;

namespace MessengerBotIntegration.Exceptions
{
    [Serializable]
    [GardalorSerializable]
    internal class QueueChannelsNotFoundException : GardalorException
    {
        public QueueChannelsNotFoundException()
        {

        }

        public QueueChannelsNotFoundException(string message)
            : base(message)
        {

        }

        public QueueChannelsNotFoundException(string message, Exception inner)
            : base(message, inner)
        {

        }

        /// <summary>
        /// Rebuilds the exception from serialized data, which the Serializable attribute needs for
        /// round-tripping.
        /// </summary>
        protected QueueChannelsNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }
}
