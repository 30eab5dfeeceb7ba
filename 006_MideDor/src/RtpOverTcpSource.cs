/*
 * Connects to a camera's RTSP stream over TCP on port 554 only. The client's callbacks then send
 * video bytes to the inherited MJPEG assembler. Audio packets become sound frames chosen by the
 * encoding named in the client's calibration trailer. Connect must create Client before Subscribe
 * runs, and Disconnect drops the client even when teardown fails.
 */
using System;
using System.Text;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Net;
using MideDor.DevCon.Ganz.Basic.RTP.Core;
using System.IO;
using Basic.Deprecated;

public abstract class RtpOverTcpSource : RtpSourceBase
{
    protected IRtspClient Client;
    protected G711Decoder Codec = new G711Decoder(RawG711UFrame.Granularity());
    


    public RtpOverTcpSource(ConnectionParameters conParams,SubStreamParameters subParams) : base(conParams,subParams)
    {
    }

    protected override bool Connect()
    {
        // Inherited connection setup runs before this attempt's client is created.
        base.Connect();

        bool result = false;

        // The address's port is not used here.
        this.Port = 554;
        
       if (this.conParams.IsSoundOn)
           this.Client = new RtspTcpClient3(this.conParams.Login, this.conParams.Password, RtspStreamType.VideoAndAudio,
                                                      Host, Port, Path, this.conParams.IsNarrow, this.conParams.IsIpv6Enabled);
       else
           this.Client = new RtspTcpClient3(this.conParams.Login, this.conParams.Password, RtspStreamType.VideoOnly,
                                                      Host, Port, Path, this.conParams.IsNarrow, this.conParams.IsIpv6Enabled);

        // Nothing is caught here: a failing constructor or Play propagates, and Play's false is
        // returned unchanged.
        result = this.Client.Play();
        
        return result;
   
    }

    protected override void Disconnect()
    {
        try
        {
            if (this.Client != null)
            {
                this.Client.Teardown();
                this.Client = null;
            }
        }
        catch (Exception)
        {
            // Cleared before rethrowing so a later Connect does not reuse a broken client.
            this.Client = null;
            throw;
        }
    }

    protected override void Subscribe()
    {
        // Requires the Client created by a prior Connect.
        this.Client.Subscribe(this.LtvVideoCallback, this.LtvAudioCallback);
    }

    private void LtvVideoCallback(byte[] b, bool k)
    {
        if (b == null || b.Length == 0)
            return;

        // Non-empty video payloads go to the MJPEG assembler from RtpSourceBase.
        this.FrameRelay.TryProcessCalibrationBreak(b, 0, b.Length);
    }

    private void LtvAudioCallback(byte[] b, bool k)
    {
        if (b == null || b.Length == 0)
            return;

        // Trailer layout is a 4-byte length, that many UTF-8 name bytes, then ASCII parameters.
        // With a 20-byte trailer and length 4, the name is bytes 4-7 and 12 parameter bytes start
        // at byte 8.
        int sizeOfTrailer = BitConverter.ToInt32(this.Client.Trailer.CalibrationTrailer, 0);
        string encoding = Encoding.UTF8.GetString(this.Client.Trailer.CalibrationTrailer, 4, sizeOfTrailer).Trim();
        
        RawSoundFrame frame = null;
        if(String.Compare(encoding,
                   EncodingFormats.AAC.ToString(), true) == 0)
        {
            string cfg = Encoding.ASCII.GetString(this.Client.Trailer.CalibrationTrailer,
                 4 + sizeOfTrailer,
                (this.Client.Trailer.CalibrationTrailer.Length - 4 - sizeOfTrailer));

            // Hex config, so "1190" gives 4496; the length fields throw on a missing or
            // non-numeric value, while bitrate falls back to 0.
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
            
            // A null decoder result ends the method with no frame for this packet.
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
            // The parameter string is parsed as a whole integer and multiplied by 1000, so "24"
            // gives 24000.
            frame = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(b), int.Parse(cfg)*1000, GBitOrder.Msb);
        }


        else if (String.Compare(encoding,
                  EncodingFormats.GSMAMR.ToString(), true) == 0)
        {
            frame = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(b));
        }
           

        // The handler and base audio processing get the same frame, in this order.
        SoundFrameHandler(frame);
        base.ProcessNewStreamAudio(frame);
       
        

        return;


    }




}
