using System;

namespace Gardalor.ClientServer.Rtsp.Utils
{
    /// <summary>
    /// Represents a RTSP Authorization error (e.g. Authorization failed).
    /// </summary>
    [Serializable]
    public class RtspAuthorizationException : RtspException
    {
        /// <summary>
        /// Initializes a new instance of the RtspAuthorizationException class.
        /// </summary>
        public RtspAuthorizationException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the RtspAuthorizationException class with a specified error
        /// message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public RtspAuthorizationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the RtspAuthorizationException class with a specified error
        /// message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The exception that is the cause of the current exception.</param>
        public RtspAuthorizationException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RtspAuthorizationException"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected RtspAuthorizationException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
