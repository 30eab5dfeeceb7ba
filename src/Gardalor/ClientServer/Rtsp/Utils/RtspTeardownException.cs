using System;

namespace Gardalor.ClientServer.Rtsp.Utils
{
    /// <summary>
    /// Represents a RTSP Teardown error.
    /// </summary>
    [Serializable]
    public class RtspTeardownException : RtspException
    {
        /// <summary>
        /// Initializes a new instance of the RtspTeardownException class.
        /// </summary>
        public RtspTeardownException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the RtspTeardownException class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public RtspTeardownException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the RtspTeardownException class with a specified error
        /// message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The exception that is the cause of the current exception.</param>
        public RtspTeardownException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RtspTeardownException"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected RtspTeardownException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
