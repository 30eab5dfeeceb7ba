/*
 * Common base for the authorization, disposed, teardown and timeout exceptions, so one catch
 * handles all four.
 */
using System;

namespace Gardalor.ClientServer.Rtsp.Utils
{
    /// <summary>
    /// Represents all RTSP-related exceptions.
    /// </summary>
    [Serializable]
    public class RtspException : Exception
    {
        public RtspException()
        {
        }

        public RtspException(string message)
            : base(message)
        {
        }

        public RtspException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Used during deserialization; derived serializable types chain their own protected
        /// constructor to it.
        /// </summary>
        protected RtspException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
