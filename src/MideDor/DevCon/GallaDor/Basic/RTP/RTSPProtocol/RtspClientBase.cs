/*
 * Drives the client side of an RTSP session with a camera. EstablishSession runs OPTIONS, then
 * DESCRIBE, then the SETUP requests the stream type calls for, then PLAY, and stops at the first
 * step that fails. Each Exchange method builds its request through an abstract Build method, logs
 * it with Authorization values masked, sends and receives it through ExchangeRequest, and passes
 * the reply to an abstract Validate method. Session carries state between steps: DESCRIBE and
 * SETUP video write into it, and StreamType reads and writes one of its fields. WriteRtspRequest
 * and ReadRtspResponse are static helpers for raw NetworkStream I/O.
 */
using MideDor.DevCon.GallaDor.Basic.RTP.Core;
using System;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

namespace MideDor.DevCon.GallaDor.Basic.RTP.RTSPProtocol
{
    /// <summary>
    /// Subclasses supply the transport (SendRequest, ReceiveResponse, ReceiveFrames), the text of
    /// each request and the check of each answer. This base class fixes the order of the handshake.
    /// </summary>
    public abstract class RtspClientBase
    {
        protected string Host;
        protected int Port;
        /// <summary>
        /// May carry a query part after '?'. DESCRIBE stores that part in Session, and SETUP video
        /// builds its URL from the part before it.
        /// </summary>
        protected string ResourcePath;
        protected bool IsInterleaved;
        protected bool IsExtendedMode;
        protected string CameraAddress;
        protected string CameraIdentifier;
        /// <summary>
        /// Any value other than None lets ExchangeDescribe send DESCRIBE a second time after a
        /// rejected answer.
        /// </summary>
        protected AuthenticationType AuthenticationMode;
        /// <summary>
        /// ExchangeDescribe and ExchangeSetupVideo write into this object, and StreamType forwards
        /// to one of its fields.
        /// </summary>
        protected ConnectionState Session;
        public abstract void ReceiveFrames(Action<byte[], bool> videoHandler, Action<byte[], bool> audioHandler, Action<byte[], bool> metadataHandler, Action<byte[]> rawHandler, CancellationToken cancellationToken);
        /// <summary>
        /// A false return here, or a null or empty string from ReceiveResponse, makes
        /// ExchangeRequest fail; exceptions from either method are caught and logged there.
        /// </summary>
        protected abstract bool SendRequest(string request, RtspCommandType commandType);
        protected abstract string ReceiveResponse(int timeout, RtspCommandType commandType);
        protected abstract bool SendOptions();
        protected abstract string BuildOptionsRequest();
        protected abstract bool ValidateOptionsAnswer(string answer);
        protected abstract string BuildDescribeRequest();
        protected abstract bool ValidateDescribeAnswer(string answer);
        protected abstract string BuildSetupVideoRequest();
        protected abstract bool ValidateSetupVideoAnswer(string answer);
        protected abstract string BuildSetupAudioRequest();
        protected abstract bool ValidateSetupAudioAnswer(string answer);
        protected abstract string BuildSetupMetadataRequest();
        protected abstract bool ValidateSetupMetadataAnswer(string answer);
        protected abstract string BuildPlayRequest();
        protected abstract bool ValidatePlayAnswer(string answer);
        protected abstract string BuildTeardownRequest();
        protected abstract bool ValidateTeardownAnswer(string answer);
        /// <summary>
        /// Encodes the whole request as UTF-8 and writes it in one call. Returns false without
        /// writing when the stream is null or the request is null or empty, and returns false when
        /// the write throws, logging the request with Authorization masked.
        /// </summary>
        public static bool WriteRtspRequest(NetworkStream stream, string request, RtspCommandType commandType)
        {
            try
            {
                if (stream == null || string.IsNullOrEmpty(request))
                {
                    return false;
                }
                byte[] data = System.Text.Encoding.UTF8.GetBytes(request);
                stream.Write(data, 0, data.Length);
                return true;
            }
            catch (Exception ex)
            {
                Logger._U8ZSeiRG735yEmtExsQPmLt1MRb(ex, "Error When sending data to the RTSP: \n protocol" + MaskCredentials(request));
                return false;
            }
        }
        /// <summary>
        /// Returns null at once for a null stream or a Teardown command, and returns null on any
        /// exception. Otherwise it returns everything read as UTF-8 text, which is empty if the
        /// first Read returns 0.
        /// </summary>
        public static string ReadRtspResponse(NetworkStream stream, byte[] terminator, int timeout, RtspCommandType commandType)
        {
            try
            {
                if (stream == null || commandType == RtspCommandType.Teardown)
                {
                    return null;
                }
                byte[] buffer = new byte[102400];
                // PLAY replies are read one byte at a time, so reading can stop as soon as the
                // terminator is complete without consuming the bytes after it. Other replies are
                // read in 5120-byte chunks.
                int chunkSize = 1;
                if (commandType != RtspCommandType.Play)
                {
                    chunkSize = 5120;
                }

                int headerEnd = -1;
                int total = 0;

                int read = 0;
                while ((read = stream.Read(buffer, total, chunkSize)) > 0)
                {
                    total += read;
                    // Grows the buffer before the next read so that Read never writes past its
                    // end. For example, with total 99000 and chunk 5120, the sum 104120 exceeds
                    // 102400, so the buffer doubles to 204800.
                    while (total + chunkSize > buffer.Length)
                        Array.Resize(ref buffer, buffer.Length * 2);
                    if (commandType == RtspCommandType.Play)
                    {
                        // Searches only bytes 0 to total for the terminator; a positive result
                        // ends the loop with the header complete.
                        headerEnd = RtspResponseParser._Jltw3eyGKj1RWMBNyZ2OL4tG5mb(buffer, terminator, 0, total);
                        if (headerEnd > 0)
                        {
                            break;
                        }
                    }
                    // When nothing is waiting, the code calls the helper once with timeout and
                    // checks again; a second empty check ends the read. A reply is therefore taken
                    // as complete after one quiet interval.
                    if (!stream.DataAvailable)
                    {
                        ThreadHelper._6Q9SbWQXDFitv3IzN0VGBhz5yEg(timeout);
                        if (!stream.DataAvailable)
                        {
                            break;
                        }
                    }
                }
                return System.Text.Encoding.UTF8.GetString(buffer, 0, total);
            }
            catch (Exception ex)
            {
                Logger._U8ZSeiRG735yEmtExsQPmLt1MRb(ex, "Error reading data from the Camera via the RTSP protocol when establishing a connection.");
                return null;
            }
        }
        public ConnectionState State
        {
            get
            {
                return Session;
            }
        }
        public MideDor.DevCon.GallaDor.Basic.RTP.Core.NetworkStreamType StreamType
        {
            get
            {
                return Session._bmSAWyVBP60r65TyfMZmHZLWhde;
            }
            set
            {
                Session._bmSAWyVBP60r65TyfMZmHZLWhde = value;
            }
        }
        /// <summary>
        /// Passed as the timeout to every Exchange call in this class.
        /// </summary>
        protected int ResponseTimeout = 1000;
        /// <summary>
        /// CR LF CR LF, the blank line that ends an RTSP header block.
        /// </summary>
        protected byte[] HeaderTerminator = new byte[] { 13, 10, 13, 10 };
        /// <summary>
        /// Only stores the connection settings; nothing touches the network until EstablishSession.
        /// </summary>
        public RtspClientBase(string cameraAddress, string cameraIdentifier, NetworkStreamType streamType, string host, int port, string resourcePath, bool isInterleaved, bool isExtendedMode)
        {
            CameraAddress = cameraAddress;
            CameraIdentifier = cameraIdentifier;
            Host = host;
            Port = port;
            ResourcePath = resourcePath;
            IsInterleaved = isInterleaved;
            IsExtendedMode = isExtendedMode;
        }
        public bool HasCameraSource
        {
            get
            {
                // False only when both the address and the identifier are null or empty; either
                // one alone is enough.
                if (string.IsNullOrEmpty(CameraAddress) && string.IsNullOrEmpty(CameraIdentifier))
                {
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// Runs the handshake in a fixed order and returns false at the first failed step. It does
        /// not tear down anything already set up, so the caller must call Teardown if needed.
        /// </summary>
        public virtual bool EstablishSession()
        {
            if (!SendOptions())
            {
                return false;
            }
            if (!ExchangeDescribe())
            {
                return false;
            }
            // StreamType is read only after DESCRIBE has been validated, so it reflects whatever
            // Session holds at that point. NoSream stops before any SETUP is sent.
            if (StreamType == NetworkStreamType.NoSream)
            {
                return false;
            }
            // Covers the four types that include video; AudioOnly skips this step.
            if (StreamType == NetworkStreamType.VideoAndAudio || StreamType == NetworkStreamType.VideoOnly || StreamType == NetworkStreamType.VideoaAndAudioAndMetadata || StreamType == NetworkStreamType.VideoAndMetadata)
            {
                if (!ExchangeSetupVideo())
                {
                    return false;
                }
            }
            // Runs after video, so the SETUP order is always video, then audio, then metadata.
            // VideoOnly and VideoAndMetadata skip audio.
            if (StreamType == NetworkStreamType.VideoAndAudio || StreamType == NetworkStreamType.AudioOnly || StreamType == NetworkStreamType.VideoaAndAudioAndMetadata)
            {
                if (!ExchangeSetupAudio())
                {
                    return false;
                }
            }
            // Metadata is set up only for the two types that name it, and always after video.
            if (StreamType == NetworkStreamType.VideoAndMetadata || StreamType == NetworkStreamType.VideoaAndAudioAndMetadata)
            {
                if (!ExchangeSetupMetadata())
                {
                    return false;
                }
            }
            if (!ExchangePlay())
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// ExchangeRequest does not cover exceptions from BuildTeardownRequest or
        /// ValidateTeardownAnswer; they are caught here and reported as false.
        /// </summary>
        public virtual bool Teardown()
        {
            try
            {
                return ExchangeTeardown();
            }
            catch (Exception ex)
            {
                Logger._U8ZSeiRG735yEmtExsQPmLt1MRb(ex, "");
                return false;
            }
        }
        /// <summary>
        /// Uses the same build, log, exchange and validate pattern as the other Exchange methods.
        /// EstablishSession calls SendOptions rather than this method.
        /// </summary>
        protected bool ExchangeOptions()
        {
            string request = BuildOptionsRequest();
            Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("It begins the administration of Options." + Environment.NewLine + "Request: " + MaskCredentials(request));
            string answer = string.Empty;
            if (!ExchangeRequest(request, out answer, ResponseTimeout, RtspCommandType.Options))
            {
                return false;
            }
            Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("Accepted an answer to the Options request." + Environment.NewLine + "Answer: " + answer);
            return ValidateOptionsAnswer(answer);
        }
        protected bool ExchangeDescribe()
        {
            bool accepted = false;
            string answer = string.Empty;
            string request = string.Empty;
            // Only a '?' after the first character counts. For "/live?ch=1" the stored value is
            // "?ch=1"; for a path without '?' it is "".
            int queryIndex = ResourcePath.IndexOf("?");
            Session._QRGt0V1S1vH8G8j7DcqAfJf4kcb = queryIndex > 0 ? ResourcePath.Substring(queryIndex) : "";
            request = BuildDescribeRequest();
            Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("It begins the dispatch of Describe." + Environment.NewLine + "Request: " + MaskCredentials(request));
            if (!ExchangeRequest(request, out answer, ResponseTimeout, RtspCommandType.Describe))
            {
                return false;
            }
            Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("Accepted the answer to the Describe request." + Environment.NewLine + "Answer: " + answer);
            accepted = ValidateDescribeAnswer(answer);
            // Retries only once, and the second validation result is final. Without an
            // authentication mode, a rejected first answer ends the exchange.
            if (!accepted && AuthenticationMode != AuthenticationType.None)
            {
                // The request is rebuilt rather than resent, so it reflects any state the first
                // ValidateDescribeAnswer call changed.
                request = BuildDescribeRequest();
                Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("It begins the dispatch of Describe." + Environment.NewLine + "Request: " + MaskCredentials(request));
                if (!ExchangeRequest(request, out answer, ResponseTimeout, RtspCommandType.Describe))
                {
                    return false;
                }
                Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("Accepted the answer to the Describe request." + Environment.NewLine + "Answer: " + answer);
                accepted = ValidateDescribeAnswer(answer);
            }
            return accepted;
        }
        protected bool ExchangeSetupVideo()
        {
            if (!Session._oMUkhKeX14Dh2u2boWxnLQ6qoXq)
            {
                int queryIndex = ResourcePath.IndexOf("?");
                Session._0cpvNt86w0SMbkDDC4xVyqCESpH = string.Format("rtsp://{0}:{1}{2}", Host, Port, queryIndex > 0 ? ResourcePath.Substring(0, queryIndex) : ResourcePath);
            }

            string request = BuildSetupVideoRequest();
            Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("The send of Setup Video begins." + Environment.NewLine + "Request: " + MaskCredentials(request));
            string answer = string.Empty;
            if (!ExchangeRequest(request, out answer, ResponseTimeout, RtspCommandType.SetupVideo))
            {
                return false;
            }
            Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("Accepted the answer to the SETUP Video request." + Environment.NewLine + "Answer: " + answer);
            return ValidateSetupVideoAnswer(answer);
        }
        protected bool ExchangeSetupAudio()
        {
            string request = BuildSetupAudioRequest();
            Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("The send of Setup Audio begins." + Environment.NewLine + "Request: " + MaskCredentials(request));
            string answer = string.Empty;
            if (!ExchangeRequest(request, out answer, ResponseTimeout, RtspCommandType.SetupAudio))
            {
                return false;
            }
            Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("Accepted the answer to the SETUP AUDIO request." + Environment.NewLine + "Answer: " + answer);
            return ValidateSetupAudioAnswer(answer);
        }
        protected bool ExchangeSetupMetadata()
        {
            string request = BuildSetupMetadataRequest();
            Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("It begins the administration of Setup Metadata." + Environment.NewLine + "Request: " + MaskCredentials(request));
            string answer = string.Empty;
            if (!ExchangeRequest(request, out answer, ResponseTimeout, RtspCommandType.SetupMetadata))
            {
                return false;
            }
            Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("Accepted the answer to the request of Setup Metadata." + Environment.NewLine + "Answer: " + answer);
            return ValidateSetupMetadataAnswer(answer);
        }
        protected bool ExchangePlay()
        {
            string request = BuildPlayRequest();
            Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("Becoming PLAY starts." + Environment.NewLine + "Request: " + MaskCredentials(request));
            string answer = string.Empty;
            if (!ExchangeRequest(request, out answer, ResponseTimeout, RtspCommandType.Play))
            {
                return false;
            }
            Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("Accepted the answer to the Play request." + Environment.NewLine + "Answer: " + answer);
            return ValidatePlayAnswer(answer);
        }
        protected bool ExchangeTeardown()
        {
            string request = BuildTeardownRequest();
            Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("Tearing Teardown begins." + Environment.NewLine + "Request: " + MaskCredentials(request));
            string answer = string.Empty;
            if (!ExchangeRequest(request, out answer, ResponseTimeout, RtspCommandType.Teardown))
            {
                return false;
            }
            Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("Accepted the answer to the Teardown request." + Environment.NewLine + "Answer: " + answer);
            return ValidateTeardownAnswer(answer);
        }
        /// <summary>
        /// Sends, then receives, and returns true only when both succeed. answer is set first so
        /// the out value is defined on every path, including exceptions.
        /// </summary>
        protected bool ExchangeRequest(string request, out string answer, int timeout, RtspCommandType commandType)
        {
            answer = string.Empty;
            try
            {
                if (!SendRequest(request, commandType))
                {
                    Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("Failure when sending a message " + commandType.ToString() + " Cameras according to the RTSP protocol.");
                    return false;
                }
                // A null or empty reply counts as failure, and answer is left holding that value.
                if (string.IsNullOrEmpty(answer = ReceiveResponse(timeout, commandType)))
                {
                    Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("Failure when receiving a message " + commandType.ToString() + " From the camera via the RTSP protocol.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger._U8ZSeiRG735yEmtExsQPmLt1MRb(ex, "Error with network interaction with the camera via the RTSP protocol.");
                return false;
            }
            return true;
        }
        private static string MaskCredentials(string request)
        {
            if (string.IsNullOrEmpty(request))
            {
                return request;
            }
            // Multiline and case-insensitive: the rest of any line that starts with
            // "Authorization:" is replaced. For example, "Authorization: Basic xyz" becomes
            // "Authorization: ***", and the header name is kept.
            return Regex.Replace(request, @"(?im)^(Authorization:)[^\r\n]*", "$1 ***");
        }
    }
}
