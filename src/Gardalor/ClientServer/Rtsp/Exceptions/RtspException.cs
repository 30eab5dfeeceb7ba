/*
 * Defines the RTSP exception types, each carrying only an optional message. All except
 * RtspHuffmanCoeffsException derive from RtspException, including RtspGenericException outside the
 * namespace, so catching RtspException covers them. RtspHuffmanCoeffsException derives straight
 * from Exception and escapes such a catch.
 */
using System;

namespace Gardalor.ClientServer.Rtsp.Exceptions {

    public class RtspBadRequestException : RtspException {
        public RtspBadRequestException(string message) : base(message) { }
    }

    /// <summary>
    /// Derives from Exception, not RtspException, so handlers that catch RtspException do not see
    /// it.
    /// </summary>
    public class RtspHuffmanCoeffsException : Exception {
        public RtspHuffmanCoeffsException() : base() { }
        public RtspHuffmanCoeffsException(string message) : base(message) { }
    }

    public class RtspAuthorizationException : RtspException {
        public RtspAuthorizationException(string message) : base(message) { }
    }

    public class RtspDisposedException : RtspException {
        public RtspDisposedException() : base() {}
        public RtspDisposedException(string message) : base(message) { }
    }

    /// <summary>
    /// Offers no message constructor, so it always carries the default exception message.
    /// </summary>
    public class RtspTeardownException : RtspException {
        public RtspTeardownException() : base() { }
    }

    public class RtspTimeoutException : RtspException {
        public RtspTimeoutException() : base() { }
        public RtspTimeoutException(string message) : base(message) { }
    }

    /// <summary>
    /// Common base for the RTSP exceptions in this file, with only parameterless and message
    /// constructors.
    /// </summary>
    public class RtspException : Exception {
        public RtspException() : base() { }
        public RtspException(string message) : base(message) { }
    }
}

public class RtspGenericException : Gardalor.ClientServer.Rtsp.Exceptions.RtspException {
    public RtspGenericException(string message) : base(message) { }
}
