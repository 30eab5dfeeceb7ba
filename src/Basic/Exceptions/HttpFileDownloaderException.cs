/*
 * Serializable ApplicationException subtype whose constructors all forward to the base, so it
 * differs from its base only by type.
 */
using System;
using System.Runtime.Serialization;

namespace Basic.Exceptions
{
    [Serializable]
    public class HttpFileDownloaderException : ApplicationException
    {
        public HttpFileDownloaderException(string message) : base(message) { }

        public HttpFileDownloaderException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        protected HttpFileDownloaderException(
		  SerializationInfo info,
		  StreamingContext context)
            : base(info, context)
        {
        }
    }
}
