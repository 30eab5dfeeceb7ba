/*
 * Connects to a camera's RTSP stream tunnelled over HTTP on the address's port. If that throws or
 * Play returns false, it tears the client down and retries with an RTSP-over-TCP client on port
 * 554. Once connected, Subscribe hands the client two callbacks. Video bytes go to the inherited
 * MJPEG assembler, and audio packets become sound frames whose type comes from the encoding named
 * in the client's calibration trailer. Subscribe uses Client directly, so it needs a successful
 * Connect first.
 */
using System;
using System.IO;
using System.Text;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Basic.Net;
using Basic.Utils.Network;
using MideDor.DevCon.Ganz.Basic.RTP.Core;
using Gardalor.RealTimeFrameProviding;
using Basic.Deprecated;

public abstract class RtpOverHttpSource3 : RtpSourceBase
{
    /// <summary>
    /// Set by Connect and cleared by Disconnect; the audio callback reads its Trailer on every
    /// packet.
    /// </summary>
    protected IRtspClient Client;
    /// <summary>
    /// Created once per source and reused for every G711 packet, across reconnects.
    /// </summary>
    protected G711Decoder Codec = new G711Decoder(RawG711UFrame.Granularity());

    public RtpOverHttpSource3(ConnectionParameters conParams,SubStreamParameters subParams):base(conParams,subParams)
    {
    }

    protected override bool Connect()
    {
        // Each attempt gets new stream and channel ids with counters back at zero, so numbering
        // after a reconnect restarts.
        this.StreamId = Guid.NewGuid();
        this.FrameIndex = 0;
        this.ChannelId = Guid.NewGuid();
        this.ChannelSequence = 0;

        bool result = false;
        try
        {

            // Defaults to 80 when the address has no port; a non-numeric port makes int.Parse
            // throw, which leads to the TCP fallback below.
            this.Port = int.Parse(NetworkAddressHelper.GetAddrPart(this.conParams.Address, AddressPart.Port, "80"));

            if (this.conParams.IsSoundOn)
                this.Client = new RtspHttpClient2(this.conParams.Login, this.conParams.Password, RtspStreamType.VideoAndAudio,
                                                           Host, Port, Path, this.conParams.IsNarrow, this.conParams.IsIpv6Enabled);
            else
                this.Client = new RtspHttpClient2(this.conParams.Login, this.conParams.Password, RtspStreamType.VideoOnly,
                                                     Host, Port, Path, this.conParams.IsNarrow, this.conParams.IsIpv6Enabled);

            // A false result from Play triggers the fallback just as an exception does.
            result = this.Client.Play();
        }
        catch (Exception ex)
        {
            Logger.Write1(ex, "Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP.");
        }

        if (result == false)
        {
            try
            {
                // A client that was built but failed to play is torn down first; a Teardown error
                // is logged and does not stop the fallback.
                if (this.Client != null)
                {
                    this.Client.Teardown();
                    this.Client = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Write1(ex.Message);
            }

            // The fallback ignores the address's port, and exceptions from this client reach the
            // caller.
            this.Port = 554;
            if (this.conParams.IsSoundOn)
                this.Client = new RtspTcpClient3(this.conParams.Login, this.conParams.Password, RtspStreamType.VideoAndAudio,
                                                           Host, Port, Path, this.conParams.IsNarrow,this.conParams.IsIpv6Enabled);
            else
                this.Client = new RtspTcpClient3(this.conParams.Login, this.conParams.Password, RtspStreamType.VideoOnly,
                                                               Host, Port, Path, this.conParams.IsNarrow, this.conParams.IsIpv6Enabled);

            result = this.Client.Play();
        }
        return result;
    }

    protected override void Disconnect()
    {
        try
        {
             if (this.Client !=null)
            {
                this.Client.Teardown();
                this.Client = null;
            }
        }
        catch (Exception)
        {
            // The client is dropped even when Teardown fails, so the next Connect builds a new
            // one.
            this.Client = null;
            throw;
        }
    }

    protected override void Subscribe()
    {
        this.Client.Subscribe(this.LtvVideoCallback, this.LtvAudioCallback);
    }

    private void LtvVideoCallback(byte[] b, bool k)
    {
        if (b == null || b.Length == 0)
            return;
        // The assembler reports finished frames through FrameReceived, which RtpSourceBase wires
        // to HandleMjpegFrame.
        this.FrameRelay.TryProcessCalibrationBreak(b, 0, b.Length);
    }

    private void LtvAudioCallback(byte[] b, bool k)
    {
        if (b == null || b.Length == 0)
            return;
        // The trailer holds a 4-byte length in machine byte order, that many UTF-8 bytes naming
        // the encoding, then ASCII parameters. For example, a 30-byte trailer with length 3 gives
        // the name from bytes 4-6 and 23 parameter bytes from byte 7.
        int sizeOfTrailer = BitConverter.ToInt32(this.Client.Trailer.CalibrationTrailer, 0);
        string encoding = Encoding.UTF8.GetString(this.Client.Trailer.CalibrationTrailer, 4, sizeOfTrailer).Trim();
        
        RawSoundFrame frame = null; 
        if (String.Compare(encoding,
                    EncodingFormats.AAC.ToString(), true) == 0)
        {
            string cfg = Encoding.ASCII.GetString(this.Client.Trailer.CalibrationTrailer,
                 4 + sizeOfTrailer,
                (this.Client.Trailer.CalibrationTrailer.Length - 4 - sizeOfTrailer));

            // config is hex, so "1210" becomes 4624; it and the three length fields throw if
            // missing or malformed, while bitrate stays 0.
            int config = int.Parse(ConfigParser.ExtractValue(cfg, "config", new char[] { '=' }, new char[] { ';' }), 
                            System.Globalization.NumberStyles.AllowHexSpecifier);

            int sizeLength = int.Parse(ConfigParser.ExtractValue(cfg, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int indexLength = int.Parse(ConfigParser.ExtractValue(cfg, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexDeltaLength = int.Parse(ConfigParser.ExtractValue(cfg, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int bitrate = 0;
            int.TryParse(ConfigParser.ExtractValue(cfg, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);
            frame = new Gardalor.Frames.Sound.RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(b), config, indexDeltaLength, indexLength, sizeLength, bitrate);
        }
        else if (String.Compare(encoding,
                     EncodingFormats.G711.ToString(), true) == 0)
        {
            
            // A null result means this packet yields no frame and nothing is passed on.
            byte[] byteG711 = this.Codec.ProcessBytes(b);
            if (byteG711 == null)
                return;
            frame= new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(byteG711));
        }
        else if (String.Compare(encoding,
                  EncodingFormats.G726.ToString(), true) == 0)
        {
            string cfg = Encoding.ASCII.GetString(this.Client.Trailer.CalibrationTrailer,
                4 + sizeOfTrailer,
               (this.Client.Trailer.CalibrationTrailer.Length - 4 - sizeOfTrailer));
            // The whole parameter string must be an integer and is scaled by 1000, so "32" becomes
            // 32000.
            frame = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(b), int.Parse(cfg) * 1000, GBitOrder.Msb);
        }

        else if (String.Compare(encoding,
                 EncodingFormats.GSMAMR.ToString(), true) == 0)
        {
            frame = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(b));
        }
          

        // SoundFrameHandler receives the frame before the base audio path does.
        SoundFrameHandler(frame);
        base.ProcessNewStreamAudio(frame);
        
       


        return;


    }
}
