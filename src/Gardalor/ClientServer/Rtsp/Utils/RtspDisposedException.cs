using System;

namespace Gardalor.ClientServer.Rtsp.Utils
{
    /// <summary>
    /// Represents a RTSP error raised on a disposed object.
    /// </summary>
    [Serializable]
    public class RtspDisposedException : RtspException
    {
        /// <summary>
        /// Initializes a new instance of the RtspDisposedException class.
        /// </summary>
        public RtspDisposedException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the RtspDisposedException class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public RtspDisposedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the RtspDisposedException class with a specified error
        /// message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The exception that is the cause of the current exception.</param>
        public RtspDisposedException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RtspDisposedException"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected RtspDisposedException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
