/*
 * Receives a camera or DVR stream over RTSP. When the track is received it resets the demuxer,
 * picks a stream type from the sound and motion-detection settings, and opens an RtspConnection3.
 * InitNewVideoStreamReceiving then registers four handlers on that connection, so it depends on
 * the connection already existing. Video packets are reassembled by FrameDemuxer, split at H.264
 * Annex B start codes and passed to the inherited sender. Sound is decoded according to the
 * encoding name held in the connection's SoundData. Finalization shuts the connection down and
 * clears it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Basic.Deprecated;
using MideDor.DevCon.IPc.Basic.RTP.Core;

/// <summary>
/// Поддержка потоков видео и аудио с DVR через RTP
/// </summary>
public abstract class RtspFrameProvider : VideoStreamProviderRtpGeneral
{
    #region |  Fields  |
    /// <summary>
    /// These flags are copied into the RtspConnection3 constructor, so changing them later does not
    /// reach an open connection.
    /// </summary>
    protected bool IsTcpTransport;
    protected RtspConnection3 connection;
    protected bool AllowKeepAlive = true;
    protected bool AllowReconnect = true;
    protected bool AllowRtcpReports = true;
    protected bool AllowAuthRetry = true;
    protected FrameDemuxer demuxer = new FrameDemuxer();
    protected G711Decoder decoder = new G711Decoder(RawG711UFrame.Granularity());
    #endregion |  Fields  |


    #region |  Construction  |
    public RtspFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // ready.. nothing to do
    }
    #endregion |  Construction  |


    #region |  Overrides / Protected virtuals  |

    protected override bool On_AfterTCPtrackReceived()
    {
        // Sound on selects VideoAndAudio; motion detection then adds metadata, giving
        // VideoaAndAudioAndMetadata, or VideoAndMetadata when sound is off.
        RtspStreamType type = RtspStreamType.None;
        if (conParams.IsSoundOn)
            type = RtspStreamType.VideoAndAudio;
        else
            type = RtspStreamType.VideoOnly;

        if (this.conParams.IsCamMDEnabled)
        {
            if (type == RtspStreamType.VideoAndAudio)
                type = RtspStreamType.VideoaAndAudioAndMetadata;
            else type = RtspStreamType.VideoAndMetadata;
        }


        // The base call resets the sender and issues a new StreamId and a new ChannelId.
        base.On_AfterTCPtrackReceived();


        // Clearing the demuxer before opening a new connection keeps leftover partial data from an
        // earlier session out of the new stream.
        this.demuxer.ResetVideoStreamReceivingProcessor();
        this.connection = new RtspConnection3(
                        this.conParams.Login,
                        this.conParams.Password,
                        type,
                        Host,
                        Port,
                        Path,
                        this.conParams.IsNarrow,
                        AllowReconnect,
                        IsTcpTransport,
                        AllowKeepAlive,
                        AllowRtcpReports,
                        AllowAuthRetry,
                        conParams.IsIpv6Enabled);

        // Its result becomes this method's result.
        return this.connection.InitializeRestreaming();
    }

    protected override void On_FinalizeVideoStreamProvider()
    {
        try
        {
            if (this.connection != null)
            {

                this.connection.FinalizeRestreaming();


                // A second finalize call does nothing because the field is null.
                this.connection = null;

            }
        }
        catch (Exception)
        {
            // The field is cleared even when shutdown fails, and the exception is rethrown to the
            // caller.
            this.connection = null;
            throw;
        }
    }

    protected virtual void _OnNALReceived_from_UDP(byte[] rtp_packet, bool srtp)
    {
        // A null or empty packet resets the demuxer instead of feeding it.
        if (rtp_packet == null || rtp_packet.Length == 0)
        {
           demuxer.ResetVideoStreamReceivingProcessor();
           return;
        }

        // Nothing is forwarded unless the demuxer returns a non-null buffer.
        byte[] nal = demuxer.ProcessRtpVideoPacket(rtp_packet, srtp);
        if (nal != null)
        {
            List<byte[]> nalStreams = FrameDemuxer.GetNALStreams(nal, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264_Annex_B));
            foreach (byte[] b in nalStreams)
            {
                if (b == null || b.Length == 0)
                    continue;
                // FrameIndex is passed by ref, so the sender can advance it.
                sender.ProcessStream(b, 0, b.Length, this.StreamId, ref this.FrameIndex);
            }
        }
    }

    protected virtual void _OnRTPSoundDataReceived(byte[] buff, bool isSRTP)
    {
        if (buff == null || buff.Length == 0)
            return;

        // The layout read here is a 4-byte length in BitConverter byte order, then the UTF-8
        // encoding name, then ASCII parameter text, e.g. a length of 5 puts the name at bytes 4-8
        // and the parameters from byte 9 to the end.
        if (connection.SoundData.multiplexingSoundRawData == null || connection.SoundData.multiplexingSoundRawData.Length < 4)
            return;

        Int32 metlen = BitConverter.ToInt32(connection.SoundData.multiplexingSoundRawData, 0);
        if (metlen < 0 || metlen > connection.SoundData.multiplexingSoundRawData.Length - 4)
            return;

        string encoding = Encoding.UTF8.GetString(connection.SoundData.multiplexingSoundRawData, 4, metlen).Trim();

        RawSoundFrame rawSoundFrame = null;
        // The last argument makes the name match case-insensitive.
        if (string.Compare(encoding, EncodingFormats.Constant_MPEG4_AAC_lat.ToString(), true) == 0)
        {
            string metastring = Encoding.ASCII.GetString(connection.SoundData.multiplexingSoundRawData, 4 + metlen, connection.SoundData.multiplexingSoundRawData.Length - 4 - metlen);
            // config is parsed as hex; int.Parse throws on missing or non-numeric text, while
            // bitrate goes through TryParse and falls back to 0.
            int config_bits = int.Parse(ConfigParser.ExtractValue(metastring, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            int sizelen = int.Parse(ConfigParser.ExtractValue(metastring, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int indexlen = int.Parse(ConfigParser.ExtractValue(metastring, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexdeltalen = int.Parse(ConfigParser.ExtractValue(metastring, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int bitrate = 0;
            int.TryParse(ConfigParser.ExtractValue(metastring, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);

            rawSoundFrame = new RawRTPAACFrame(
                                                        ReferencedBytes.CreateReferencedBytesFrom(buff),
                                                        config_bits,
                                                        indexdeltalen,
                                                        indexlen,
                                                        sizelen,
                                                        bitrate
                                              );
            }
        else if (string.Compare(encoding, EncodingFormats.Constant_G711_U_Law.ToString(), true) == 0)
        {

           byte[] wav_buff = decoder.GetStreamFromPackets_g711u(buff);

            // The decoder can yield null, and then nothing is forwarded.
            if (wav_buff == null) return;

           rawSoundFrame = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(wav_buff));
        }
        else if (string.Compare(encoding, EncodingFormats.Constant_G726.ToString(), true) == 0)
        {
            string metastring = Encoding.ASCII.GetString(connection.SoundData.multiplexingSoundRawData, 4 + metlen, connection.SoundData.multiplexingSoundRawData.Length - 4 - metlen);

            // The whole parameter text is read as a number in thousands, e.g. "32" gives 32000.
            rawSoundFrame = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(buff), Int32.Parse(metastring) * 1000, Gardalor.Frames.Sound.GBitOrder.Unknown);
        }
        else if (string.Compare(encoding, EncodingFormats.Constant_AMR.ToString(), true) == 0)
        {
            rawSoundFrame = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(buff));
        }


        FrameProviderBase2._OnStreamReceived(rawSoundFrame);

        base._OnRawSoundFrameReceived(rawSoundFrame);
    }

    protected virtual void _OnMetadataReceived(byte[] buff, bool isSRTP)
    {
        // Only guards the input; the metadata is not processed further here.
        if (buff == null || buff.Length==0)
            return;
    }

    protected virtual void _OnRTCPReceived(byte[] buff)
    {
        // Only guards the input; RTCP packets are not processed further here.
        if (buff == null || buff.Length == 0)
            return;
    }

    protected override void InitNewVideoStreamReceiving()
    {
        // Requires connection to have been created by On_AfterTCPtrackReceived first, otherwise
        // this throws NullReferenceException.
        this.connection.SetReceivers(_OnNALReceived_from_UDP, _OnRTPSoundDataReceived, _OnMetadataReceived, _OnRTCPReceived);
    }
    #endregion |  Overrides / Protected virtuals &|
}
