/*
 * Connects to a camera over RTSP tunnelled in HTTP and, if that fails, over plain RTSP on TCP. It
 * then feeds the received channel payloads into the base connection: video bytes go to
 * VideoParser, and audio bytes become sound frames chosen by the session's audio format.
 * OpenStream must succeed before PlaybackLoop, which hands OnVideoData and OnSoundData to the
 * session's ReceiveStreams as callbacks. CameraSession is the shared state: OpenStream sets it,
 * the callbacks read it, and ClearSources releases it.
 */
namespace CameraStreaming
{
    using System;
    using System.Globalization;
    using System.Text;
    using Gardalor;
    using Gardalor.Config;
    using Gardalor.Exceptions;
    using Gardalor.Frames;
    using Gardalor.Frames.Id;
    using Gardalor.Frames.Sound;
    using Gardalor.RealTimeFrameProviding;
    using Basic.Deprecated;
    using Basic.Diagnostics;
    using MideDor.DevCon.Vivotek.Basic.RTP.Core;
    
    public abstract class RtpStreamConnectionBase : CameraConnectionBase
    {
        protected RtspSessionClient CameraSession;
        /// <summary>
        /// Built with RawG711UFrame.Granularity(); because it is a field, buffered G.711 u-law
        /// bytes persist across OnSoundData calls.
        /// </summary>
        protected FixedBlockBuffer UlawDecoder = new FixedBlockBuffer(RawG711UFrame.Granularity());
        public RtpStreamConnectionBase(ConnectionParameters parameters, SubStreamParameters currentSubStream) : base(parameters, currentSubStream) { }

        #region Connect Stub

        protected override bool OpenStream(System.Threading.CancellationToken taskCancellationToken)
        {
            // Every open gets fresh stream IDs and zeroed counters, so a reconnect starts new
            // video and audio streams.
            this.VideoStreamId = Guid.NewGuid();
            this.VideoFrameCounter = 0L;
            this.AudioStreamId = Guid.NewGuid();
            this.AudioFrameCounter = 0L;

            bool rtspTcpVideoConnResult = false;

            //RTP OVER HTTP
            try
            {
                // The port comes from the device address and defaults to 80 when there is none;
                // int.Parse throws on a non-numeric port, which the catch below logs before the
                // TCP fallback runs.
                Port = int.Parse(StreamHelpers.NetworkAddressHelper.GetAddressPart(DeviceSettings.Address, Basic.Utils.Network.AddressPart.Port, "80"));
                // The sound setting only chooses the requested stream type; the other constructor
                // arguments are the same in both branches.
                if (DeviceSettings.IsSoundOn)
                {
                    CameraSession = new RtspOverHttpClient(DeviceSettings.Login, DeviceSettings.Password, RtspStreamType.VideoAndAudio,
                       Host, Port, AccessPath, DeviceSettings.IsNarrow, DeviceSettings.IsIpv6Enabled);
                }
                else
                {
                    CameraSession = new RtspOverHttpClient(DeviceSettings.Login, DeviceSettings.Password, RtspStreamType.VideoOnly,
                       Host, Port, AccessPath, DeviceSettings.IsNarrow, DeviceSettings.IsIpv6Enabled);
                }
                rtspTcpVideoConnResult = CameraSession.Connect();
            }
            catch (Exception exc)
            {
                StreamHelpers.Logger.Error(exc, "Error When connecting to the camera via RTP OVER HTTP, the RTP OVER TCP connection will be completed.");
            }
            // Reached when the HTTP attempt threw or Connect returned false; any half-open session
            // is disconnected and dropped before a new one replaces it.
            if (rtspTcpVideoConnResult == false)
            {
                try
                {
                    if (CameraSession != null)
                    {
                        CameraSession.Disconnect();
                        CameraSession = null;
                    }
                }
                catch (Exception exc)
                {
                    // A failing Disconnect is only logged, so the fallback still runs.
                    StreamHelpers.Logger.Info(exc.Message);
                }

                // The fallback always uses port 554, whatever port the address gave.
                Port = 554;
                {
                    //connect
                    if (DeviceSettings.IsSoundOn)
                    {
                        CameraSession = new RtspOverTcpClient(DeviceSettings.Login, DeviceSettings.Password, RtspStreamType.VideoAndAudio,
                           Host, Port, AccessPath, DeviceSettings.IsNarrow, DeviceSettings.IsIpv6Enabled);
                    }
                    else
                    {
                        CameraSession = new RtspOverTcpClient(DeviceSettings.Login, DeviceSettings.Password, RtspStreamType.VideoOnly,
                           Host, Port, AccessPath, DeviceSettings.IsNarrow, DeviceSettings.IsIpv6Enabled);
                    }
                    // Unlike the HTTP attempt, exceptions here are not caught and reach the caller
                    // of OpenStream.
                    rtspTcpVideoConnResult = CameraSession.Connect();
                }
            }

            // This is false only when both transports report a failed Connect.
            return rtspTcpVideoConnResult;
        }

        #endregion

        #region Disconnect Common

        protected override void ClearSources()
        {
            try
            {
                if (CameraSession != null)
                {
                    CameraSession.Disconnect();
                    CameraSession = null;
                }
            }
            catch (Exception)
            {
                // The field is cleared before rethrowing, so a later call does not try to
                // disconnect the same session again.
                CameraSession = null;
                throw;
            }
        }

        #endregion

        #region Abstract Receive Stub

        protected override void PlaybackLoop(System.Threading.CancellationToken cancellationToken)
        {
            // Runs the session's receive loop with the two callbacks below, so it needs the
            // session that OpenStream set up.
            CameraSession.ReceiveStreams(OnVideoData, OnSoundData, cancellationToken);
        }

        /// <summary>
        /// The bool argument is ignored; null or empty payloads are skipped so the parser only
        /// receives real bytes.
        /// </summary>
        protected virtual void OnVideoData(byte[] payloadForChannelZero, bool iHaveNoIdeaWhatIsThisRudiment)
        {
            if (payloadForChannelZero == null)
                return;
            if (payloadForChannelZero.Length == 0)
                return;
            VideoParser.Append(payloadForChannelZero, 0, payloadForChannelZero.Length);
        }

        protected virtual void OnSoundData(byte[] payloadForChannelOne, bool iHaveNoIdeaWhatIsThisRudiment)
        {
            if (payloadForChannelOne == null)
                return;
            if (payloadForChannelOne.Length == 0)
                return;
            RawSoundFrame rawSoundFrame = null;
            // AudioFormatInfo is laid out as a 4-byte length N, read with BitConverter in machine
            // byte order, then N bytes of UTF-8 format name, then the remaining bytes as ASCII
            // format parameters; deserializeType holds N.
            int deserializeType = BitConverter.ToInt32(CameraSession.GetSessionState().AudioFormatInfo, 0);
            var format = Encoding.UTF8.GetString(CameraSession.GetSessionState().AudioFormatInfo, 4,
                deserializeType).Trim();
            // Format names are compared case-insensitively with the enum member names.
            if (String.Compare(format, EncodingFormats.AAC.ToString(), true) == 0)
            {
                string configInformationForAAC = Encoding.ASCII.GetString(
                    CameraSession.GetSessionState().AudioFormatInfo,
                    (4 + deserializeType),
                    CameraSession.GetSessionState().AudioFormatInfo.Length -
                    (4 + deserializeType));
                // config is parsed as hexadecimal, so config=1210 gives 0x1210 = 4624. SizeLength,
                // IndexLength and IndexDeltaLength must be present and numeric or int.Parse
                // throws, while a missing or malformed bitrate leaves it at 0.
                int config = int.Parse(TextParser.ExtractBetweenChars(configInformationForAAC, "config", new[] { '=' }, new[] { ';' }),
                    NumberStyles.AllowHexSpecifier);
                int sizeLength = int.Parse(TextParser.ExtractBetweenChars(configInformationForAAC, "SizeLength", new[] { '=' }, new[] { ';' }));
                int indexLength = int.Parse(TextParser.ExtractBetweenChars(configInformationForAAC, "IndexLength", new[] { '=' }, new[] { ';' }));
                int indexDeltaLength = int.Parse(TextParser.ExtractBetweenChars(configInformationForAAC, "IndexDeltaLength", new[] { '=' }, new[] { ';' }));
                int bitrate = 0;
                int.TryParse(TextParser.ExtractBetweenChars(configInformationForAAC, "bitrate", new[] { '=' }, new[] { ';' }), out bitrate);
                rawSoundFrame = new RawRTPAACFrame(
                BufferConverter.ToFrameData(payloadForChannelOne),
                config, indexDeltaLength, indexLength, sizeLength, bitrate);
            }
            else if (String.Compare(format, EncodingFormats.G711U.ToString(), true) == 0)
            {
                var arrRtponly = this.UlawDecoder.Push(payloadForChannelOne);
                // Push returns null while it has no block ready; the method then returns without
                // dispatching anything.
                if (arrRtponly == null)
                    return;
                rawSoundFrame = new RawG711UFrame(BufferConverter.ToFrameData(arrRtponly));
            }
            else if (String.Compare(format, EncodingFormats.G726.ToString(), true) == 0)
            {
                string stringbitrate = Encoding.ASCII.GetString(
                    CameraSession.GetSessionState().AudioFormatInfo,
                    4 + deserializeType, CameraSession.GetSessionState().AudioFormatInfo.Length -
                    (4 + deserializeType));
                // For G.726 the parameter text is a single number scaled by 1000, so 32 becomes a
                // bitRate of 32000.
                rawSoundFrame = new RawG726Frame(BufferConverter.ToFrameData(payloadForChannelOne),
                    bitRate: int.Parse(stringbitrate) * 1000,
                    bitOrder: GBitOrder.RTP);
            }
            else if (string.Compare(format, EncodingFormats.GSMAMR.ToString(), true) == 0)
            {
                rawSoundFrame = new RawGSMAMRFrame(BufferConverter.ToFrameData(payloadForChannelOne));
            }
            // Each frame goes to the dispatcher first and then into the base connection through
            // PushFrame.
            StreamHelpers.FrameDispatcher.Dispatch(rawSoundFrame);
            //фрейм передается в основной код
            base.PushFrame(rawSoundFrame);
        }

        #endregion
    }
}
