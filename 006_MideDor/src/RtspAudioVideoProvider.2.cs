/*
 * Receives audio and video over RTSP and turns the data into frames for the provider pipeline.
 * Connect runs the base connect and then opens an RTSP client on the host, port and path it holds,
 * asking for audio as well only when sound is on. StartReceiving needs a successful Connect,
 * because it registers OnVideoData and OnAudioData on that client. Video data is split into chunks
 * and dispatched. Audio data is wrapped in a frame type chosen from the encoding name stored in
 * the client's audio parameters.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Basic.Device.CameraService;
using Basic.Deprecated;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using Gardalor.Frames.Sound;
using Gardalor.Frames;
using MideDor.DevCon.Ganz.Basic.RTP.Core;
using Basic.Utils;

public abstract class RtspAudioVideoProvider : StreamProviderBase5
{
    /// <summary>
    /// Created by Connect and set to null by Disconnect, so StartReceiving and OnAudioData rely on
    /// a connection being open.
    /// </summary>
    private IRtspClient rtspClient;
    public RtspAudioVideoProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool Connect()
    {
        // The base result is not checked; the method's outcome comes from the RTSP client's
        // Connect alone.
        base.Connect();

        try
        {
            if (conParams.IsSoundOn)
            {
                this.rtspClient = new RtspClient(conParams.Login, conParams.Password,
                    RtspStreamType.VideoAndAudio, Host, Port,
                    Path, conParams.IsNarrow, conParams.IsIpv6Enabled);
            }
            else
            {
                this.rtspClient = new RtspClient(conParams.Login, conParams.Password,
                    RtspStreamType.VideoOnly, Host, Port,
                    Path, conParams.IsNarrow, conParams.IsIpv6Enabled);
            }


            // Any exception from creating or connecting the client is logged and turned into
            // false, so callers see a failure instead of an exception.
            return this.rtspClient.Connect();
        }
        catch (Exception e)
        {
            Logger.WriteReport(string.Format("Неудачное установление соединения с камерой.\n{0}",
                e.ToString()));
            return false;
        }
    }

    protected override void Disconnect()
    {
        try
        {
            if (this.rtspClient != null)
            {
                this.rtspClient.Disconnect();
                // Cleared after a successful disconnect, so a second call does nothing.
                this.rtspClient = null;
            }
        }
        catch (Exception)
        {
            throw;
        }
    }

    private void OnVideoData(byte[] b, bool isSoundOn)
    {
        if (b != null)
        {
            // Each chunk from the splitter is dispatched on its own. FrameIndex is passed by
            // reference, so the dispatcher advances the provider's shared counter.
            List<byte[]> l = ChunkSplitter.Split(b);
            foreach (byte[] c in l)
            {
                if (c == null || c.Length == 0)
                {
                    continue;
                }
                FrameDispatcher3.Dispatch(c, 0, c.Length, isSoundOn, this.StreamId, ref this.FrameIndex);
            }
        }
    }

    private void OnAudioData(byte[] b, bool isSoundOn)
    {
        if (b == null)
        {
            return;
        }

        // RawData starts with a 32-bit length N, then N bytes of encoding name, then the rest as
        // configuration text. For example, N = 3 puts the name in bytes 4 to 6 and the
        // configuration from byte 7 on.
        int rtpPacketSizeFieldLength = BitConverter.ToInt32(this.rtspClient.AudioParameters.RawData, 0);

        string encoding = Encoding.UTF8.GetString(this.rtspClient.AudioParameters.RawData,
            4, rtpPacketSizeFieldLength).Trim();

        RawSoundFrame frame = null;
        // Encoding names are compared ignoring case against the format enum's names.
        if (string.Compare(encoding, EncodingFormats.AAC.ToString(), true) == 0)
        {
            string config = Encoding.ASCII.GetString(this.rtspClient.AudioParameters.RawData, 4 + rtpPacketSizeFieldLength, this.rtspClient.AudioParameters.RawData.Length - 4 - rtpPacketSizeFieldLength);
            // config is read as hexadecimal. It and the three length fields must be present and
            // numeric, or Int32.Parse throws.
            int nConfig = Int32.Parse(ConfigParser.ExtractValue(config, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            int nSizeLength = Int32.Parse(ConfigParser.ExtractValue(config, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int nIndexLength = Int32.Parse(ConfigParser.ExtractValue(config, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int nIndexDeltaLength = Int32.Parse(ConfigParser.ExtractValue(config, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int bitrate = 0;
            // Bitrate is optional: a missing or unparsable value leaves it at 0.
            Int32.TryParse(ConfigParser.ExtractValue(config, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);
            frame = new RawRTPAACFrame(
                ReferencedBytes.CreateReferencedBytesFrom(b),
                nConfig,
                nIndexDeltaLength,
                nIndexLength,
                nSizeLength,
                bitrate
            );
        }
        else if (string.Compare(encoding, EncodingFormats.G711_PCMU.ToString(), true) == 0)
        {
            frame = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(b));
        }
        else if (string.Compare(encoding, EncodingFormats.G7226_16.ToString(), true) == 0) 
        {
            string config = Encoding.ASCII.GetString(this.rtspClient.AudioParameters.RawData, 4 + rtpPacketSizeFieldLength, this.rtspClient.AudioParameters.RawData.Length - 4 - rtpPacketSizeFieldLength);
            // The whole configuration text must be an integer, and it is multiplied by 1000. For
            // example, "16" gives 16000.
            frame = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(b), Int32.Parse(config) * 1000, GBitOrder.LittleEndian);
        }
        else if (string.Compare(encoding, EncodingFormats.GSM_AMR.ToString(), true) == 0) 
        {
            frame = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(b));
        }

        FrameProviderBase2.InitializeFrame(frame);
        base.OnSoundFrameReceived(frame);
    }
    /// <summary>
    /// Connect must have succeeded first, because this uses rtspClient directly.
    /// </summary>
    protected override void StartReceiving()
    {
        this.rtspClient.StartReceiving(
                new Action<byte[], bool>(this.OnVideoData), new Action<byte[], bool>(this.OnAudioData));
    }

}
