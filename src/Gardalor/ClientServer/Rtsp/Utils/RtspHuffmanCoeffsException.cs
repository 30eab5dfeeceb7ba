using System;

namespace Gardalor.ClientServer.Rtsp.Utils
{
    /// <summary>
    /// Represents a RTSP Huffman coeefcients error (e.g. An incorrect/invalid Huffman coefcient was provided).
    /// </summary>
    [Serializable]
    public class RtspHuffmanCoeffsException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the RtspHuffmanCoeffsException class.
        /// </summary>
        public RtspHuffmanCoeffsException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the RtspHuffmanCoeffsException class with a specified error
        /// message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public RtspHuffmanCoeffsException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the RtspHuffmanCoeffsException class with a specified error
        /// message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The exception that is the cause of the current exception.</param>
        public RtspHuffmanCoeffsException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RtspHuffmanCoeffsException"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected RtspHuffmanCoeffsException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
