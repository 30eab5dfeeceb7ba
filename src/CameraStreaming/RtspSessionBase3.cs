/*
 * Runs an RTSP client handshake as a fixed series of steps, each built, sent and parsed by a
 * derived class. IsReadyToPlay checks the connection, sends DESCRIBE, sends SETUP for each track
 * the stream type includes, then sends PLAY, and stops at the first failure. Every step goes
 * through SendAndReceive, which calls the derived SendRequest and ReceiveResponse. The static
 * SendRtspMessage and ReadRtspResponse give derived classes UTF-8 writing and reading over a
 * NetworkStream. streamInfo, path and authType are shared between these steps and the derived
 * builders and parsers.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using StreamHelpers;

namespace CameraStreaming
{
    public abstract class RtspSessionBase3
    {
        protected string host;

        protected int port;

        protected string path;

        protected bool useTcpTransport;

        protected bool _isUseExternalSdpParse;

        protected string _login;

        protected string password;

        protected AuthenticationType authType;

        protected StreamSettings streamInfo;

        /// <summary>
        /// Passed as the reply timeout to ReceiveResponse on every step, 200 ms unless changed.
        /// </summary>
        protected int timeoutMs = 200;

        /// <summary>
        /// 默认应答控制符
        /// </summary>
        protected byte[] DefaultEndTeg = new byte[] { (byte)'\r', (byte)'\n', (byte)'\r', (byte)'\n' };

        #region .: 构造函数 :.

        public RtspSessionBase3(string login, string password, RtspStreamType streamType, string host, int port, string path, bool useTcpTransport, bool isUseExternalSdpParse)
        {
            this.password = password;
            _login = login;
            this.host = host;
            this.port = port;

            this.path = path;

            this.useTcpTransport = useTcpTransport;
            _isUseExternalSdpParse = isUseExternalSdpParse;
        }

        #endregion

        #region .: 属性 :.

        public StreamSettings StreamInfo
        {
            get
            {
                return streamInfo;
            }
        }

        public RtspStreamType GetStreamType()
        {
            return streamInfo.StreamType;
        }

        public void SetStreamType(RtspStreamType streamType)
        {
            streamInfo.StreamType = streamType;
        }

        /// <summary>
        /// False only when both login and password are null or empty, so a login with an empty
        /// password still counts.
        /// </summary>
        public bool HasCredentials
        {
            get
            {
                if (string.IsNullOrEmpty(_login) && string.IsNullOrEmpty(password))
                {
                    return false;
                }

                return true;
            }
        }

        #endregion

        #region .: 会话 :.

        /// <summary>
        /// Short-circuits in RTSP order, and the stream type is read only after Describe succeeds.
        /// For example, VideoAndMetadata sets up video, skips audio, sets up metadata, then plays.
        /// None fails before any SETUP is sent.
        /// </summary>
        public virtual bool IsReadyToPlay()
        {
            if (!this.IsConnectionReady())
            {
                return false;
            }

            if (!this.Describe())
            {
                return false;
            }

            RtspStreamType streamType = GetStreamType();

            if (streamType == RtspStreamType.None)
            {
                return false;
            }

            bool hasVideo = streamType == RtspStreamType.VideoAndAudio
                || streamType == RtspStreamType.VideoOnly
                || streamType == RtspStreamType.VideoaAndAudioAndMetadata
                || streamType == RtspStreamType.VideoAndMetadata;

            if (hasVideo && !this.SetupVideo())
            {
                return false;
            }

            bool hasAudio = streamType == RtspStreamType.VideoAndAudio
                || streamType == RtspStreamType.AudioOnly
                || streamType == RtspStreamType.VideoaAndAudioAndMetadata;

            if (hasAudio && !this.SetupAudio())
            {
                return false;
            }

            bool hasMetadata = streamType == RtspStreamType.VideoAndMetadata
                || streamType == RtspStreamType.VideoaAndAudioAndMetadata;

            if (hasMetadata && !this.SetupMetadata())
            {
                return false;
            }

            return this.Play();
        }

        /// <summary>
        /// Logs any exception from Teardown and reports it as false instead of letting it escape.
        /// </summary>
        public virtual bool TryTeardown()
        {
            try
            {
                return this.Teardown();
            }
            catch (Exception ex)
            {
                Logger.PrintLog(ex, "");
                return false;
            }
        }

        /// <summary>
        /// IsReadyToPlay does not call this. The result is whatever ParseOptionsResponse decides
        /// about the reply.
        /// </summary>
        protected bool SendOptions()
        {
            string optionsCmd = BuildOptionsRequest();

            string recvstr = string.Empty;

            if (!SendAndReceive(optionsCmd, out recvstr, this.timeoutMs, RtspCommandType.Options))
            {
                return false;
            }

            return ParseOptionsResponse(recvstr);
        }

        protected bool Describe()
        {
            bool retb = false;

            string recvstr = string.Empty;

            // The query part, from the first '?' on, goes to RtspRequestArg for the builders. For
            // path /live?ch=1 it is ?ch=1. A path with no '?', or one starting with '?', gives an
            // empty string.
            int iqueryIdx = this.path.IndexOf("?");
            streamInfo.RtspRequestArg = iqueryIdx > 0 ? this.path.Substring(iqueryIdx) : "";

            string describeCmd = BuildDescribeRequest();

            Logger.PrintLogOk("It begins the dispatch of Describe." + Environment.NewLine + "Request: " + describeCmd);

            if (!SendAndReceive(describeCmd, out recvstr, this.timeoutMs, RtspCommandType.Describe))
            {
                return false;
            }

            Logger.PrintLogOk("Accepted the answer to the Describe request." + Environment.NewLine + "Answer: " + recvstr);

            retb = ParseDescribeResponse(recvstr);

            // A failed parse gets exactly one more try with a freshly built request, unless
            // authType is BASIC. A second failure, or a send or receive failure, returns false.
            if (!retb)
            {
                if (authType != AuthenticationType.BASIC)
                {
                    describeCmd = BuildDescribeRequest();

                    Logger.PrintLogOk("It begins the dispatch of Describe." + Environment.NewLine + "Request: " + describeCmd);

                    if (!SendAndReceive(describeCmd, out recvstr, this.timeoutMs, RtspCommandType.Describe))
                    {
                        return false;
                    }

                    Logger.PrintLogOk("Accepted the answer to the Describe request." + Environment.NewLine + "Answer: " + recvstr);

                    retb = ParseDescribeResponse(recvstr);
                }
            }

            return retb;
        }

        protected bool SetupVideo()
        {
            if (!streamInfo.UseExternalSdpParse)
            {
                int iQueryIdx = this.path.IndexOf("?");
                streamInfo.SetupVideoUrl = string.Format("rtsp://{0}{1}", host, iQueryIdx > 0 ? this.path.Substring(0, iQueryIdx) : this.path);
            }

            string setupVideoCmd = BuildSetupVideoRequest();

            Logger.PrintLogOk("The send of Setup Video begins." + Environment.NewLine + "Request: " + setupVideoCmd);

            string recvstr = string.Empty;

            if (!SendAndReceive(setupVideoCmd, out recvstr, this.timeoutMs, RtspCommandType.SetupVideo))
            {
                return false;
            }

            Logger.PrintLogOk("Accepted the answer to the SETUP Video request." + Environment.NewLine + "Answer: " + recvstr);

            return ParseSetupVideoResponse(recvstr);
        }

        /// <summary>
        /// Unlike video, no URL is prepared here, so BuildSetupAudioRequest must work from state
        /// already set.
        /// </summary>
        protected bool SetupAudio()
        {
            string setupAudioCmd = BuildSetupAudioRequest();

            Logger.PrintLogOk("The send of Setup Audio begins." + Environment.NewLine + "Request: " + setupAudioCmd);

            string recvstr = string.Empty;

            if (!SendAndReceive(setupAudioCmd, out recvstr, this.timeoutMs, RtspCommandType.SetupAudio))
            {
                return false;
            }

            Logger.PrintLogOk("Accepted the answer to the SETUP AUDIO request." + Environment.NewLine + "Answer: " + recvstr);

            return ParseSetupAudioResponse(recvstr);
        }

        protected bool SetupMetadata()
        {
            string setupMetadataCmd = this.BuildSetupMetadataRequest();

            Logger.PrintLogOk("It begins the administration of Setup Metadata." + Environment.NewLine + "Request: " + setupMetadataCmd);

            string recvstr = string.Empty;

            if (!SendAndReceive(setupMetadataCmd, out recvstr, this.timeoutMs, RtspCommandType.SetupMetadata))
            {
                return false;
            }

            Logger.PrintLogOk("Accepted the answer to the request of Setup Metadata." + Environment.NewLine + "Answer: " + recvstr);

            return ParseSetupMetadataResponse(recvstr);
        }

        protected bool Play()
        {
            string playCmd = this.BuildPlayRequest();

            Logger.PrintLogOk("Becoming PLAY starts." + Environment.NewLine + "Request: " + playCmd);

            string recvstr = string.Empty;

            if (!SendAndReceive(playCmd, out recvstr, this.timeoutMs, RtspCommandType.Play))
            {
                return false;
            }

            Logger.PrintLogOk("Accepted the answer to the Play request." + Environment.NewLine + "Answer: " + recvstr);

            return ParsePlayResponse(recvstr);
        }

        protected bool Teardown()
        {
            string teardownCmd = this.BuildTeardownRequest();

            Logger.PrintLogOk("Tearing Teardown begins." + Environment.NewLine + "Request: " + teardownCmd);

            string recvstr = string.Empty;

            if (!SendAndReceive(teardownCmd, out recvstr, this.timeoutMs, RtspCommandType.Teardown))
            {
                return false;
            }

            Logger.PrintLogOk("Accepted the answer to the Teardown request." + Environment.NewLine + "Answer: " + recvstr);

            return ParseTeardownResponse(recvstr);
        }

        /// <summary>
        /// Common path of every step. A false send, a null or empty reply, or any exception (which
        /// is logged) yields false. stringRecv stays empty if sending fails or throws.
        /// </summary>
        protected bool SendAndReceive(string stringSend, out string stringRecv, int timeoutMs, RtspCommandType commandType)
        {
            stringRecv = string.Empty;

            try
            {
                bool sendb = this.SendRequest(stringSend, commandType);

                if (!sendb)
                {
                    Logger.PrintLogOk("Failure when sending a message " + commandType.ToString() + " Cameras according to the RTSP protocol.");

                    return false;
                }

                stringRecv = this.ReceiveResponse(timeoutMs, commandType);

                if (string.IsNullOrEmpty(stringRecv))
                {
                    Logger.PrintLogOk("Failure when receiving a message " + commandType.ToString() + " From the camera via the RTSP protocol.");

                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.PrintLog(ex, "Error with network interaction with the camera via the RTSP protocol.");

                return false;
            }

            return true;
        }

        #endregion

        #region .: StaticTools :.

        /// <summary>
        /// Writes the whole message as UTF-8 in one Write call. A null stream or a null or empty
        /// message returns false without writing, and write errors are logged and return false.
        /// </summary>
        public static bool SendRtspMessage(NetworkStream stream, string stringSend, RtspCommandType type)
        {
            try
            {
                if (null == stream || string.IsNullOrEmpty(stringSend))
                {
                    return false;
                }

                byte[] data = Encoding.UTF8.GetBytes(stringSend);
                stream.Write(data, 0, data.Length);

                return true;
            }
            catch (Exception ex)
            {
                Logger.PrintLog(ex, "Error When sending data to the RTSP: \n protocol" + stringSend);
                return false;
            }
        }

        /// <summary>
        /// Reads a reply into a buffer that grows as needed, then decodes the bytes read as UTF-8.
        /// recvLast4bytes is searched for only on Play; other commands stop when the stream goes
        /// quiet.
        /// </summary>
        public static string ReadRtspResponse(NetworkStream stream, byte[] recvLast4bytes, int timeoutMs, RtspCommandType type)
        {
            try
            {
                // Returns null at once, reading nothing, for a null stream or for Teardown.
                if (null == stream || type == RtspCommandType.Teardown)
                {
                    return null;
                }

                byte[] buf = new byte[102400];

                // Play reads one byte per call, so reading stops right after the terminator and
                // leaves any later bytes unread in the socket. Other replies read up to 5120 bytes
                // per call.
                int packagePartCut = 1;

                if (type != RtspCommandType.Play)
                {
                    packagePartCut = 5120;
                }

                int TotalLengthRead = 0;
                int CurrentPacLength = 0;

                while ((CurrentPacLength = stream.Read(buf, TotalLengthRead, packagePartCut)) > 0)
                {
                    TotalLengthRead += CurrentPacLength;

                    // Doubles until the next chunk surely fits. With 97300 bytes read and
                    // 5120-byte chunks, 102420 exceeds 102400, so the buffer grows to 204800.
                    while (TotalLengthRead + packagePartCut > buf.Length)
                    {
                        Array.Resize(ref buf, buf.Length * 2);
                    }

                    if (type == RtspCommandType.Play)
                    {
                        // Only an index above zero counts as found, so a terminator at the very
                        // start of the buffer does not end the read.
                        int indexOf_PacEnd = ByteSearch.IndexOf(buf, recvLast4bytes, 0, TotalLengthRead);
                        if (indexOf_PacEnd > 0)
                        {
                            break;
                        }
                    }

                    // When nothing is waiting, sleeps timeoutMs and stops only if still nothing
                    // arrived. Read itself blocks until data comes or the connection closes, and a
                    // zero-byte Read also ends the loop.
                    if (!stream.DataAvailable)
                    {
                        ThreadHelper.Sleep(timeoutMs);

                        if (!stream.DataAvailable)
                        {
                            break;
                        }
                    }
                }

                // Only the bytes actually read are decoded, and any exception is logged and gives
                // null.
                return Encoding.UTF8.GetString(buf, 0, TotalLengthRead);
            }
            catch (Exception ex)
            {
                Logger.PrintLog(ex, "Error reading data from the Camera via the RTSP protocol when establishing a connection.");
                return null;
            }
        }

        #endregion

        #region .: 保护的抽象方法 :.

        public abstract void StartReceiving(Action<byte[], bool> ArrivedVideoData, Action<byte[], bool> ArrivedAudioData, Action<byte[], bool> ArrivedMetadata, Action<byte[]> ArrivedSdp, CancellationToken token);

        /// <summary>
        /// Each Build method supplies the text that the matching step sends, and the matching Parse
        /// method's bool decides whether that step succeeded.
        /// </summary>
        protected abstract bool SendRequest(string stringSend, RtspCommandType type);

        protected abstract string ReceiveResponse(int timeoutMs, RtspCommandType type);

        /// <summary>
        /// Checked first by IsReadyToPlay; false stops the handshake before any request is sent.
        /// </summary>
        protected abstract bool IsConnectionReady();

        protected abstract string BuildOptionsRequest();

        protected abstract bool ParseOptionsResponse(string outstring);

        protected abstract string BuildDescribeRequest();

        protected abstract bool ParseDescribeResponse(string outstring);

        protected abstract string BuildSetupVideoRequest();

        protected abstract bool ParseSetupVideoResponse(string outstring);

        protected abstract string BuildSetupAudioRequest();

        protected abstract bool ParseSetupAudioResponse(string outstring);

        protected abstract string BuildSetupMetadataRequest();

        protected abstract bool ParseSetupMetadataResponse(string outstring);

        protected abstract string BuildPlayRequest();

        protected abstract bool ParsePlayResponse(string outstring);

        protected abstract string BuildTeardownRequest();

        protected abstract bool ParseTeardownResponse(string outstring);

        #endregion

    }
}
