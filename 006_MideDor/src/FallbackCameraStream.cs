/*
 * Connects to a camera with an RTSP-over-HTTP client and, if that connection fails, retries with a
 * TCP client, then turns the client's callbacks into output. Connect picks the stream type from
 * the sound and motion-detection settings before either client is built. RegisterFrameHandlers
 * must follow a successful Connect because it uses Client. Video payloads go straight to
 * RawDataSink. Sound payloads are decoded according to the codec name stored in the sound track's
 * FormatData and raised as sound frames.
 */
using System;
using System.Text;

public abstract class FallbackCameraStream : FrameProviderBase8
{
    /// <summary>
    /// This flag and the Enable flags do not change which client is tried; they are passed
    /// unchanged to both the HTTP and the TCP client constructors.
    /// </summary>
    protected bool UseTcpFallback;

    protected RtspClient2 Client;

    protected bool EnableKeepAlive = true;

    protected bool EnableAuthentication = true;

    protected bool EnableRetransmission = true;

    protected bool EnableMetadata = true;

    /// <summary>
    /// Keeps state across OnSoundData calls, so G711 payloads are gathered through it rather than
    /// raised one packet at a time.
    /// </summary>
    protected G711Decoder G711Codec = new G711Decoder(Gardalor.Frames.Sound.RawG711UFrame.Granularity());

    public FallbackCameraStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams) { }

    protected override bool Connect()
    {
        // Sound adds audio and camera motion detection adds metadata; e.g. sound on with detection
        // on gives VideoaAndAudioAndMetadata, and both off gives VideoOnly.
        MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType rspType = MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType.None;
        if (this.conParams.IsSoundOn)
        {
            rspType = MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType.VideoAndAudio;
        }
        else
        {
            rspType = MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType.VideoOnly;
        }
        if (this.conParams.IsCamMDEnabled)
        {
            if (rspType == MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType.VideoAndAudio)
            {
                rspType = MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata;
            }
            else
            {
                rspType = MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType.VideoAndMetadata;
            }
        }
        base.Connect();
        bool flag = false;
        this.Client = new RtspHttpTunnelClient2(this.conParams.Login, this.conParams.Password, rspType, this.Host, this.Port, this.Path, this.conParams.IsNarrow, this.EnableAuthentication, this.UseTcpFallback, this.EnableKeepAlive, this.EnableMetadata, this.EnableRetransmission, conParams.IsIpv6Enabled);
        flag = this.Client.Connect();
        if (!flag)
        {
            Logger.Write("Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP.");
            // The TCP retry takes its port from the configured address, with "554" passed as the
            // default, and rebuilds ContentBase to match that port.
            this.Port = int.Parse(NetworkAddressHelper.GetAddressPart(this.conParams.Address, Basic.Utils.Network.AddressPart.PORT, "554"));
            this.ContentBase = String.Format("rtsp://{0}:{1}{2}",
                this.Host,
                this.Port,
                this.Path);
            this.Client = new RtspTcpClient4(this.conParams.Login, this.conParams.Password, rspType, this.Host, this.Port, this.Path, this.conParams.IsNarrow, this.EnableAuthentication, this.UseTcpFallback, this.EnableKeepAlive, this.EnableMetadata, this.EnableRetransmission, conParams.IsIpv6Enabled);
            flag = this.Client.Connect();
        }
        // False only when the HTTP attempt fails and the TCP retry fails too.
        return flag;
    }

    protected override void Disconnect()
    {
        try
        {
            if (this.Client != null)
            {
                this.Client.Disconnect();
                this.Client = null;
            }
        }
        catch (Exception)
        {
            // Drops the client even when its Disconnect throws, so a later Disconnect won't call
            // into it again; the exception is still rethrown.
            this.Client = null;
            throw;
        }
    }

    protected override void RegisterFrameHandlers()
    {
        // Client is null before Connect and after Disconnect, so this must run in between.
        this.Client.SetHandlers(this.OnVideoData, this.OnSoundData, this.OnEventData, this.OnRawData);
    }

    protected virtual void OnVideoData(byte[] b, bool c)
    {
        if (b == null || b.Length == 0)
        {
            return;
        }
        // The whole payload is written unchanged; no start-code splitting or dispatching happens
        // on this path.
        RawDataSink.Write(b, 0, b.Length);
    }

    protected virtual void OnSoundData(byte[] b, bool c)
    {
        if (b == null || b.Length == 0)
        {
            return;
        }
        // FormatData holds a 4-byte length, then that many bytes of codec name, then a parameter
        // string; e.g. length 3 and name "AAC" put the parameters from byte 7 on.
        int title_len = BitConverter.ToInt32(Client.SoundTrack.FormatData, 0);
        string title = Encoding.UTF8.GetString(Client.SoundTrack.FormatData, 4, title_len).Trim();

        Gardalor.Frames.Sound.RawSoundFrame frame = null;
        if (String.Compare(title, Basic.Deprecated.EncodingFormats.AAC.ToString(), true) == 0)
        {
            string copy_str = Encoding.ASCII.GetString(Client.SoundTrack.FormatData, 4 + title_len, Client.SoundTrack.FormatData.Length - 4 - title_len);
            // Values are read as key=value entries separated by ';'. config is hexadecimal, so
            // "config=1210" gives 0x1210, i.e. 4624. A non-numeric config or length field makes
            // int.Parse throw, while bitrate just stays 0.
            int config = int.Parse(ConfigParser.ExtractValue(copy_str, "config", new char[1] { '=' }, new char[1] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            int sizeLen = int.Parse(ConfigParser.ExtractValue(copy_str, "SizeLength", new char[1] { '=' }, new char[1] { ';' }));
            int IndexLength = int.Parse(ConfigParser.ExtractValue(copy_str, "IndexLength", new char[1] { '=' }, new char[1] { ';' }));
            int IndexDeltaLength = int.Parse(ConfigParser.ExtractValue(copy_str, "IndexDeltaLength", new char[1] { '=' }, new char[1] { ';' }));
            int bitres = 0;
            int.TryParse(ConfigParser.ExtractValue(copy_str, "bitrate", new char[1] { '=' }, new char[1] { ';' }), out bitres);
            frame = new Gardalor.Frames.Sound.RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(b), config, IndexDeltaLength, IndexLength, sizeLen, bitres);
        }
        else if (String.Compare(title, Basic.Deprecated.EncodingFormats.G711u.ToString(), true) == 0)
        {
            byte[] frameData = G711Codec.Accumulate(b);
            // A null from Accumulate means no frame is ready, so the method returns without
            // raising anything.
            if (frameData == null)
            {
                return;
            }
            frame = new Gardalor.Frames.Sound.RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(frameData));
        }
        else if (String.Compare(title, Basic.Deprecated.EncodingFormats.G726.ToString(), true) == 0)
        {
            string copy_str = Encoding.ASCII.GetString(Client.SoundTrack.FormatData, 4 + title_len, Client.SoundTrack.FormatData.Length - 4 - title_len);
            // The parameter string is a plain number scaled by 1000, so "32" gives 32000.
            frame = new Gardalor.Frames.Sound.RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(b), int.Parse(copy_str) * 1000, Gardalor.Frames.Sound.GBitOrder.Normal);
        }
        else if (String.Compare(title, Basic.Deprecated.EncodingFormats.AMR.ToString(), true) == 0)
        {
            frame = new Gardalor.Frames.Sound.RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(b));
        }
        // A codec name matching none of the branches (compared ignoring case) leaves frame null,
        // and the packet is dropped.
        if (frame == null)
        {
            return;
        }
        FrameProviderBase2.PrepareFrame(frame);
        base.RaiseSoundFrame(frame);
    }

    protected virtual void OnEventData(byte[] b, bool c)
    {
        // Event and raw data are only checked and dropped here; derived classes can override these
        // virtual handlers to use them.
        if (b == null || (b.Length == 0))
        {
            return;
        }
    }

    protected virtual void OnRawData(byte[] b)
    {
        if (b == null || (b.Length == 0))
        {
            return;
        }
    }
}
