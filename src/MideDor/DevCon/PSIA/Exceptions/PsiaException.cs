/*
 * Exception type for PSIA-related failures, with the message, inner-exception and serialization
 * constructors that ApplicationException supports.
 */
using System;

namespace MideDor.DevCon.PSIA.Exceptions {
    [Serializable]
    public class PsiaException : ApplicationException {
        public PsiaException(string message) : base(message) {
        }

        public PsiaException(string message, Exception inner) : base(message, inner) {
        }

        /// <summary>
        /// Lets the exception be rebuilt when a serialized instance is read back.
        /// </summary>
        protected PsiaException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) :
            base(info, context) {
        }
    }
}
