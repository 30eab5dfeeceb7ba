/*
 * Declares an internal exception type derived from GardalorException that carries both
 * serialization attributes, with constructors that pass their arguments straight to the base
 * class.
 */
using System;

namespace Gardalor.Network.WebSockets
{
    [Serializable]
    [GardalorSerializable]
    internal class CommandProcessorNotFoundException : GardalorException
    {
        public CommandProcessorNotFoundException ()
        {
        }

        public CommandProcessorNotFoundException (string message)
            : base (message)
        {
        }

        public CommandProcessorNotFoundException (string message, Exception inner)
            : base (message, inner)
        {
        }

        /// <summary>
        /// The runtime calls this when it rebuilds the exception from serialized data.
        /// </summary>
        protected CommandProcessorNotFoundException (System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base (info, context)
        {
        }
    }
}
