/*
 * Connects to a camera over RTP: first through an RtpOverHttpSession and, if that fails to start,
 * through an RtspTcpSession on the RTSP port. _CreateBaseRTPConnection picks the stream type and
 * builds the session, _InitRTPConnector then registers this class's callbacks on it, and
 * _ReleaseBaseRTPConnection stops it. Video packets go unchanged to RawDataSink. Audio packets are
 * wrapped in a sound frame chosen by the codec name in the session's audio format header, then
 * passed to AcceptGlobalFrame and the base sound handler.
 */
using System;
using System.Text;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using Basic;
using Basic.Deprecated;
using Basic.Threading;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using Gardalor.Frames.Sound;
using Basic.Utils.Network;

public abstract class RtpFallbackStreamProvider : RtspStreamProviderBase2
{
    /// <summary>
    /// These flags are passed in a fixed order to both session constructors and are read again on
    /// every connection attempt, so changes take effect on the next connect.
    /// </summary>
    protected bool m_sessionOption2;
    protected RtspSessionBase m_rtpConnector;
    protected bool m_sessionOption3 = true;
    protected bool m_sessionOption1 = true;
    protected bool HasConfig = true;
    protected bool m_sessionOption4 = true;
    /// <summary>
    /// One decoder instance is reused for every A-law packet of this provider.
    /// </summary>
    protected G711Decoder g711 = new G711Decoder(RawG711UFrame.Granularity());

    public RtpFallbackStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool _CreateBaseRTPConnection()
    {
        // Sound and camera motion detection combine into the type, e.g. sound on with motion
        // detection on gives VideoaAndAudioAndMetadata, sound off with it on gives
        // VideoAndMetadata.
        RtspStreamType rtpStreamType = RtspStreamType.None;
        if (conParams.IsSoundOn)
            rtpStreamType = RtspStreamType.VideoAndAudio;
        else
            rtpStreamType = RtspStreamType.VideoOnly;

        if (conParams.IsCamMDEnabled)
        {
            if (rtpStreamType == RtspStreamType.VideoAndAudio)
                rtpStreamType = RtspStreamType.VideoaAndAudioAndMetadata;
            else
                rtpStreamType = RtspStreamType.VideoAndMetadata;
        }

        // The base result is ignored; only the session start decides the return value.
        base._CreateBaseRTPConnection();

        bool rtpConnectionResult = false;
        // The first attempt uses the Host, Port and Path already held by the provider.
        m_rtpConnector = new RtpOverHttpSession(conParams.Login, conParams.Password, rtpStreamType, Host, Port, Path, conParams.IsNarrow, m_sessionOption1, m_sessionOption2, m_sessionOption3, m_sessionOption4, HasConfig, conParams.IsIpv6Enabled);
        rtpConnectionResult = m_rtpConnector.Start();

        if (!rtpConnectionResult)
        {
            Logger.ErrorMessage("Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP.");

            Port = Int32.Parse(NetworkAddressHelper.GetNetworkAddressPart(conParams.Address, AddressPart.Port, "554"));
            ContentBase = String.Format("rtsp://{0}:{1}{2}", Host, Port, Path);

            // The TCP result is returned as is, so false means both transports failed.
            m_rtpConnector = new RtspTcpSession(conParams.Login, conParams.Password, rtpStreamType, Host, Port, Path, conParams.IsNarrow, m_sessionOption1, m_sessionOption2, m_sessionOption3, m_sessionOption4, HasConfig, conParams.IsIpv6Enabled);
            rtpConnectionResult = m_rtpConnector.Start();
        }

        return rtpConnectionResult;
    }

    protected override void _ReleaseBaseRTPConnection()
    {
        try
        {
            // A provider that was never connected or was already released is skipped.
            if (m_rtpConnector != null)
            {
                m_rtpConnector.StopAll();
                m_rtpConnector = null;
            }
            
        }
        catch (Exception)
        {
            // The reference is dropped even when StopAll throws, so a later release does not stop
            // the same session again.
            m_rtpConnector = null;
            throw;
        }
    }

    protected override void _InitRTPConnector()
    {
        // Needs m_rtpConnector from a successful _CreateBaseRTPConnection; called earlier it
        // throws a NullReferenceException.
        m_rtpConnector.InitializeCallbackDefined(OnVideoPacket, OnAudioPacket, _CurrFrameIndexReceived, OnAudioFrame);
    }

    protected virtual void OnVideoPacket(byte[] rtpPacket, bool IsMarker)
    {
        if (rtpPacket == null || rtpPacket.Length == 0)
            return;

        // The marker flag is not used here, so packets are not grouped into frames before the
        // sink.
        RawDataSink.AcceptData(rtpPacket, 0, rtpPacket.Length);
    }

    protected virtual void OnAudioPacket(byte[] rtpPacket, bool IsMarker)
    {

        if (rtpPacket == null || rtpPacket.Length == 0)
            return;

        int headerLength;
        // The format header starts with a 4-byte length, then that many UTF-8 bytes of codec name,
        // then parameter text; e.g. length 5 puts the name at bytes 4–8 and parameters from byte 9
        // to the end.
        headerLength = BitConverter.ToInt32(m_rtpConnector.AudioInfo.FormatHeader, 0);
        string Format = Encoding.UTF8.GetString(m_rtpConnector.AudioInfo.FormatHeader, 4, headerLength).Trim();

        RawSoundFrame soundFrame = null;
        if (String.Compare(Format, EncodingFormats.MPEG4_GENERIC.ToString(), true) == 0)
        {
            #region MPEG4_GENERIC

            string HeaderValue = Encoding.ASCII.GetString(m_rtpConnector.AudioInfo.FormatHeader, 4 + headerLength, m_rtpConnector.AudioInfo.FormatHeader.Length - 4 - headerLength);

            // Values are looked up in the parameter text with '=' between key and value and ';'
            // between pairs.
            string configValue = ConfigParser.ExtractValue(HeaderValue, "config", new char[] { '=' }, new char[] { ';' });
            // config is hexadecimal, e.g. "1210" becomes 4624.
            int config = Int32.Parse(configValue, System.Globalization.NumberStyles.AllowHexSpecifier);

            int sizeLength = Int32.Parse(ConfigParser.ExtractValue(HeaderValue, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int indexLength = Int32.Parse(ConfigParser.ExtractValue(HeaderValue, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexDeltaLength = Int32.Parse(ConfigParser.ExtractValue(HeaderValue, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));

            int bitrate = 0;
            // Unlike the other fields, which make Int32.Parse throw when invalid, a missing or
            // invalid bitrate just leaves 0.
            int.TryParse(ConfigParser.ExtractValue(HeaderValue, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);

            soundFrame = new RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(rtpPacket), config, indexDeltaLength, indexLength, sizeLength, bitrate);

            #endregion
        }
        else if (String.Compare(Format, EncodingFormats.A_LAW.ToString(), true) == 0)
        {
            #region G7_11_A

            byte[] ulaw = g711.Decode(rtpPacket);
            // A packet the decoder cannot handle is dropped with no frame sent.
            if (ulaw == null)
                return;
            soundFrame = new RawG711AFrame(ReferencedBytes.CreateReferencedBytesFrom(ulaw));

            #endregion
        }
        else if (String.Compare(Format, EncodingFormats.G726_16.ToString(), true) == 0)
        {
            #region G726_16

            string Frequency = Encoding.ASCII.GetString(m_rtpConnector.AudioInfo.FormatHeader, 4 + headerLength, m_rtpConnector.AudioInfo.FormatHeader.Length - 4 - headerLength);
            // The parameter text holds the rate in kHz, e.g. "8" becomes 8000.
            soundFrame = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(rtpPacket), Int32.Parse(Frequency) * 1000, GBitOrder.BigEndian);

            #endregion
        }
        else if (String.Compare(Format, EncodingFormats.GSM_04_08.ToString(), true) == 0)
        {
            #region GSM

            soundFrame = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(rtpPacket));

            #endregion
        }

        // The frame is offered to the global sink before the base sound handler.
        FrameProviderBase2.AcceptGlobalFrame(soundFrame);
        base.OnSoundFrameFromSource(soundFrame);

    } // OnAudioPacket

    /// <summary>
    /// Only checks for an empty packet; derived classes override it to use the callback.
    /// </summary>
    protected virtual void _CurrFrameIndexReceived(byte[] rtpPacket, bool IsMarker)
    {
        if (rtpPacket == null || rtpPacket.Length == 0)
            return;
    }

    /// <summary>
    /// Only checks for an empty frame; derived classes override it to use the callback.
    /// </summary>
    protected virtual void OnAudioFrame(byte[] audioFrame)
    {
        if (audioFrame == null || audioFrame.Length == 0)
            return;
    }

}
