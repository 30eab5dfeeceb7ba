/*
 * Connects to a camera through a single RtpOverHttpSession3 with no second transport, turning any
 * exception from building or starting it into a logged failure. Video packets are cut at H.264
 * start codes and fed piece by piece into the inherited FrameDispatcherField, which assembles
 * frames and hands them back through OnVideoFrame. Audio packets become sound frames chosen by the
 * codec name in the session's format header, with A-law, μ-law, MPEG4-generic, G.726 and GSM
 * branches. _InitRTPConnector depends on the session that _CreateBaseRTPConnection stores.
 */
using System;
using System.Collections.Generic;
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

public abstract class RtpOverHttpStreamProvider2 : FrameDispatchingProvider
{
    /// <summary>
    /// These flags are passed in a fixed order to the session constructor and are read on each
    /// connection attempt.
    /// </summary>
    protected bool m_sessionOption2;
    protected RtspSessionBase m_rtpConnector;
    protected bool m_sessionOption3 = true;
    protected bool m_sessionOption1 = true;
    protected bool HasConfig = true;
    protected bool m_sessionOption4 = true;
    protected G711Decoder g711 = new G711Decoder(RawG711UFrame.Granularity());

    public RtpOverHttpStreamProvider2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {

    }

    protected override bool _CreateBaseRTPConnection()
    {
        // Sound and motion detection combine, e.g. sound off with motion detection on gives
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

        // Resets the dispatcher, StreamId, FrameIndex, ChannelId and ChannelSequence so no partial
        // frame from an earlier connection mixes into the new one.
        base._CreateBaseRTPConnection();

        try
        {

            m_rtpConnector = new RtpOverHttpSession3(conParams.Login, conParams.Password, rtpStreamType, Host, Port, Path, conParams.IsNarrow, m_sessionOption1, m_sessionOption2, m_sessionOption3, m_sessionOption4, HasConfig, conParams.IsIpv6Enabled);

            // The start result is returned directly; a false result is not logged here.
            return m_rtpConnector.Start();

        }
        catch (Exception exc)
        {
            Logger.ErrorMessage(String.Format("Неудачное установление соединения с камерой.\n{0}", exc.ToString()));
            // Construction or start exceptions are logged with their full text and reported only
            // as false.
            return false;
        }
    }

    protected override void _ReleaseBaseRTPConnection()
    {

        try
        {
            if (m_rtpConnector != null)
            {
                m_rtpConnector.StopAll();
                m_rtpConnector = null;
            }
            
        }
        catch (Exception)
        {
            // Unlike a plain null-out, the rethrow leaves m_rtpConnector set when StopAll throws.
            throw;
        }

    }

    protected override void _InitRTPConnector()
    {
        // Needs m_rtpConnector from a successful _CreateBaseRTPConnection, otherwise it throws a
        // NullReferenceException.
        m_rtpConnector.InitializeCallbackDefined(OnVideoPacket, OnAudioPacket, _CurrFrameIndexReceived, OnAudioFrame);
    }

    protected virtual void OnVideoPacket(byte[] rtpPacket, bool IsMarker)
    {
        if (rtpPacket == null || rtpPacket.Length == 0)
            return;

        // One RTP payload can carry several NAL units, so it is split at H.264 start codes before
        // dispatching.
        List<byte[]> _subFrames = FrameSplitter7.SplitSubByte(rtpPacket, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264));
        if (_subFrames.Count > 0)
        {
            // All pieces except the last are sent with marker false, so only the final piece can
            // close a frame; e.g. three pieces with IsMarker true give false, false, true.
            for (int i = 0; i < _subFrames.Count - 1; i++)
                FrameDispatcherField.AcceptData(_subFrames[i], 0, _subFrames[i].Length, false, StreamId, ref FrameIndex);

            // FrameIndex is passed by reference so the dispatcher can advance it across packets.
            FrameDispatcherField.AcceptData(_subFrames[_subFrames.Count - 1], 0, _subFrames[_subFrames.Count - 1].Length, IsMarker, StreamId, ref FrameIndex);
        }
    }

    protected virtual void OnAudioPacket(byte[] rtpPacket, bool IsMarker)
    {
        if (rtpPacket == null || rtpPacket.Length == 0)
            return;

        int headerLength;
        // The header holds a 4-byte name length, the UTF-8 codec name, then parameter text; e.g.
        // length 5 puts the name at bytes 4–8 and parameters from byte 9 to the end.
        headerLength = BitConverter.ToInt32(m_rtpConnector.AudioInfo.FormatHeader, 0);
        string Format = Encoding.UTF8.GetString(m_rtpConnector.AudioInfo.FormatHeader, 4, headerLength).Trim();

        RawSoundFrame soundFrame = null;
        if (String.Compare(Format, EncodingFormats.MPEG4_GENERIC.ToString(), true) == 0)
        {
            #region MPEG4_GENERIC

            string HeaderValue = Encoding.ASCII.GetString(m_rtpConnector.AudioInfo.FormatHeader, 4 + headerLength, m_rtpConnector.AudioInfo.FormatHeader.Length - 4 - headerLength);

            string configValue = ConfigParser.ExtractValue(HeaderValue, "config", new char[] { '=' }, new char[] { ';' });
            // config is hexadecimal, e.g. "1210" becomes 4624, and an invalid value makes
            // Int32.Parse throw out of this callback.
            int config = Int32.Parse(configValue, System.Globalization.NumberStyles.AllowHexSpecifier);

            int sizeLength = Int32.Parse(ConfigParser.ExtractValue(HeaderValue, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int indexLength = Int32.Parse(ConfigParser.ExtractValue(HeaderValue, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexDeltaLength = Int32.Parse(ConfigParser.ExtractValue(HeaderValue, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));

            int bitrate = 0;
            // A missing or invalid bitrate leaves 0 instead of throwing.
            int.TryParse(ConfigParser.ExtractValue(HeaderValue, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);

            soundFrame = new RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(rtpPacket), config, indexDeltaLength, indexLength, sizeLength, bitrate);

            #endregion
        }
        else if (String.Compare(Format, EncodingFormats.A_LAW.ToString(), true) == 0)
        {
            #region G7_11_A

            byte[] ulaw = g711.Decode(rtpPacket);
            // A packet the decoder returns null for is dropped without any frame.
            if (ulaw == null)
                return;
            soundFrame = new RawG711AFrame(ReferencedBytes.CreateReferencedBytesFrom(ulaw));

            #endregion
        }
        else if (String.Compare(Format, EncodingFormats.U_LAW.ToString(), true) == 0)
        {
            #region G7_11_U

            byte[] alaw = g711.Decode(rtpPacket);
            // This branch also uses the shared g711 decoder and drops packets it returns null for.
            if (alaw == null)
                return;
            soundFrame = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(alaw));


            #endregion
        }
        else if (String.Compare(Format, EncodingFormats.G726_16.ToString(), true) == 0)
        {
            #region G726_16

            string Frequency = Encoding.ASCII.GetString(m_rtpConnector.AudioInfo.FormatHeader, 4 + headerLength, m_rtpConnector.AudioInfo.FormatHeader.Length - 4 - headerLength);
            // The parameter text is the rate in kHz, e.g. "16" becomes 16000.
            soundFrame = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(rtpPacket), Int32.Parse(Frequency) * 1000, GBitOrder.BigEndian);

            #endregion
        }
        else if (String.Compare(Format, EncodingFormats.GSM_04_08.ToString(), true) == 0)
        {
            #region GSM

            soundFrame = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(rtpPacket));

            #endregion
        }

        // The global sink receives the frame before the base sound handler.
        FrameProviderBase2.AcceptGlobalFrame(soundFrame);
        base.OnSoundFrameFromSource(soundFrame);
    }

    /// <summary>
    /// Only rejects an empty packet; derived classes override it to act on the callback.
    /// </summary>
    protected virtual void _CurrFrameIndexReceived(byte[] rtpPacket, bool IsMarker)
    {
        if (rtpPacket == null || rtpPacket.Length == 0)
            return;
    }

    /// <summary>
    /// Only rejects an empty frame; derived classes override it to act on the callback.
    /// </summary>
    protected virtual void OnAudioFrame(byte[] audioFrame)
    {
        if (audioFrame == null || audioFrame.Length == 0)
            return;
    }

}
