using System;

namespace Gardalor.ClientServer.Rtsp.Utils
{
    /// <summary>
    /// Represents a RTSP Timeout error.
    /// </summary>
    [Serializable]
    public class RtspTimeoutException : RtspException
    {
        /// <summary>
        /// Initializes a new instance of the RtspTimeoutException class.
        /// </summary>
        public RtspTimeoutException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the RtspTimeoutException class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public RtspTimeoutException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the RtspTimeoutException class with a specified error
        /// message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The exception that is the cause of the current exception.</param>
        public RtspTimeoutException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RtspTimeoutException"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected RtspTimeoutException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
