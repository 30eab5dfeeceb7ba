/*
 * Takes camera video and audio over RTSP and passes them into the frame-provider pipeline. Two
 * abstract sources follow the same path. OpenStream resets the stream counters in
 * MjpegFrameSourceBase, picks a stream type from the connection parameters and connects an RTSP
 * client; RtspFallbackFrameSource tries an HTTP-tunnel client first and then a plain TCP client.
 * RegisterCallbacks hooks the client to the handlers. Video bytes are written into FrameRelay,
 * whose MJPEG callback stamps and publishes each frame, and audio bytes become a codec-specific
 * frame chosen from the client's AudioFormat data. Client is shared state: OpenStream sets it and
 * Disconnect clears it.
 */
using System;
using System.Text;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using MideDor.DevCon.Caldabex.Basic.RTP.Decoders;
using MideDor.DevCon.Caldabex.Basic.RTP.Filters;
using MideDor.DevCon.Caldabex.Basic.RTP.Handlers;
using System.IO;
using Yank.Trassir.DeviceConnector;
using Gardalor.Unity;
using Gardalor.Plugins.MideDor.MediaDataInfo;
using Gardalor.Plugins.MideDor.Archive.Data;
using Basic;
using Gardalor.MediaUtils;
using Basic.Utils.Network;
using Gardalor.RealTimeFrameProviding;
using System.Drawing.Imaging;
using System.Collections.Concurrent;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.Processes.Reactions.Custom;
using Gardalor.Frames.Sound;
using Basic.Processing;
using Gardalor.Connector.ProtocollessCams;
using Basic.Utils.Conversion;
using Basic.Utils.Debug;
using System.Net.Sockets;
using System.Diagnostics;
using Basic.Files;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.Net.Security;
using MideDor.DevCon.Caldabex.Foundation;
using AutoLocateServices;
using Gardalor.RealTimeFrameProviding.File;
using Gardalor.Framework;
using System.Web;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceModel.Discovery;
using MideDor.DevCon.Caldabex.Basic.RTP.Security;

public abstract class RtspFallbackFrameSource : MjpegFrameSourceBase
{

    /// <summary>
    /// These flags are passed unchanged to whichever client constructor OpenStream uses, so a
    /// derived class must set them before OpenStream runs for them to take effect.
    /// </summary>
    protected bool UseTcpFallback = false;
    protected RtspClientBase Client = null;
    protected bool EnableHttpTunnel = true;

    protected bool EnableKeepAlive = true;
    protected bool EnableAudioTrack = true;
    protected bool EnableVideoTrack = true;

    /// <summary>
    /// One decoder instance is kept for the life of the source, so any state it holds carries over
    /// from one PCMU packet to the next.
    /// </summary>
    protected G711Decoder G711Granularizer = new G711Decoder(Gardalor.Frames.Sound.RawG711UFrame.Granularity());
    public RtspFallbackFrameSource(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) :
        base(conParams, subParams)
    {
    }

    /// <summary>
    /// Connects through an HTTP tunnel and falls back to plain RTSP over TCP when that fails; the
    /// result is whatever the last Connect call returned.
    /// </summary>
    protected override bool OpenStream()
    {
        MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType stream = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.None;

        // The stream type is built in two steps: sound picks VideoAndAudio or VideoOnly, then
        // camera motion detection adds metadata. For example, sound off with MD on gives
        // VideoAndMetadata.
        if (conParams.IsSoundOn == true)
        {
            stream = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio;
        }
        else
        {
            stream = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly;
        }

        if (conParams.IsCamMDEnabled == true)
        {
            if (stream == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio)
            {
                stream = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata;
            }
            else
            {
                stream = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndMetadata;
            }
        }

        // This runs before the client is created, so StreamId, FrameIndex, ChannelId and
        // ChannelSequence are reset for every new connection; its return value (always true) is
        // ignored.
        base.OpenStream();
        bool ret = false;
        
        Client = new RtspHttpTunnelClient3(conParams.Login, conParams.Password, stream, Host, Port, Path, conParams.IsNarrow, EnableKeepAlive, UseTcpFallback, EnableHttpTunnel, EnableVideoTrack, EnableAudioTrack, conParams.IsIpv6Enabled);
        ret = Client.Connect();

        if (ret == false)
        {
            // Logs the failed HTTP-tunnel attempt before the TCP attempt is made.
            Logger.LogError("Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP.");

            Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "554"));
            ContentBase = String.Format("rtsp://{0}:{1}{2}", Host, Port, Path);

            // The tunnel client in Client is replaced here without a Disconnect call on it.
            Client = new RtspTcpClient2(conParams.Login, conParams.Password, stream, Host, Port, Path, conParams.IsNarrow, EnableKeepAlive, UseTcpFallback, EnableHttpTunnel, EnableVideoTrack, EnableAudioTrack, conParams.IsIpv6Enabled);
            ret = Client.Connect();
        }
        	
        return ret;
    }

    /// <summary>
    /// Client is set to null whether Client.Disconnect succeeds or throws, so a second Disconnect
    /// does not touch the same client again; any exception is still rethrown to the caller.
    /// </summary>
    protected override void Disconnect()
    {
        try
        {
            if (Client != null)
            {
                Client.Disconnect();
                Client = null;
            }
        }
        catch (Exception ex)
        {
            Client = null;
            throw;
        }

    }

    /// <summary>
    /// Client must already have been created by OpenStream; if it is null this throws
    /// NullReferenceException.
    /// </summary>
    protected override void RegisterCallbacks()
    {
        Client.SetCallbacks(OnVideoFrameReceived, OnSoundFrameReceived, OnAudioMetadataReceived, OnEventReceived);
    }

    /// <summary>
    /// Empty packets are dropped. Otherwise the bytes go to FrameRelay, which calls
    /// OnMjpegFrameReceived through its MjpegFrameReady handler.
    /// </summary>
    protected virtual void OnVideoFrameReceived(byte[] b, bool c)// video
    {
        if (b == null || b.Length == 0)
        {
            return;
        }

        FrameRelay.Write(b, 0, b.Length);
    }

    protected virtual void OnSoundFrameReceived(byte[] b, bool c)// audio
    {
        if (b == null || b.Length == 0)
        {
            return;
        }

        // AudioFormat.Data starts with a 4-byte length N, followed by N bytes of UTF-8 codec name
        // and then ASCII codec parameters. For example, N = 3 and "AAC" put the parameters at byte
        // 7.
        int offset = BitConverter.ToInt32(Client.AudioFormat.Data, 0);
        string encod = System.Text.Encoding.UTF8.GetString(Client.AudioFormat.Data, 4, offset).Trim();

        Gardalor.Frames.Sound.RawSoundFrame raw = null;

        // Codec names are compared ignoring case. An encoding that matches none of the branches
        // leaves raw null, and the packet is dropped.
        if (String.Compare(encod, Basic.Deprecated.EncodingFormats.AAC.ToString(), true) == 0)
        {
            string param = System.Text.Encoding.ASCII.GetString(Client.AudioFormat.Data, 4 + offset, Client.AudioFormat.Data.Length - 4 - offset);
            // config is parsed as hex. config, SizeLength, IndexLength and IndexDeltaLength use
            // int.Parse and throw if a key is missing or malformed, while bitrate uses TryParse
            // and stays 0 on failure. Keys are split by '=' and pairs by ';'.
            int config = int.Parse(ConfigParser.ExtractValue(param, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            int sizeLength = int.Parse(ConfigParser.ExtractValue(param, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int iIndexLength = int.Parse(ConfigParser.ExtractValue(param, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int iIndexDeltaLength = int.Parse(ConfigParser.ExtractValue(param, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int bitrate = 0;
            int.TryParse(ConfigParser.ExtractValue(param, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);

            raw = new Gardalor.Frames.Sound.RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(b), 
				config, iIndexDeltaLength, iIndexLength, sizeLength, bitrate);

         }
        else if (String.Compare(encod, Basic.Deprecated.EncodingFormats.PCMU.ToString(), true) == 0)
        {
            // A null result from the decoder means no frame is published for this packet.
            byte[] pcm = this.G711Granularizer.Process(b);
            if (pcm == null)
            {
                return;
            }

            raw = new Gardalor.Frames.Sound.RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(pcm));
        }
        else if (String.Compare(encod, Basic.Deprecated.EncodingFormats.G726.ToString(), true) == 0)
        {
            // The whole parameter section is parsed as one integer and multiplied by 1000; "32"
            // becomes 32000.
            string param = System.Text.Encoding.ASCII.GetString(Client.AudioFormat.Data, 4 + offset, Client.AudioFormat.Data.Length - 4 - offset);

            raw = new Gardalor.Frames.Sound.RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(b), int.Parse(param) * 1000, GBitOrder.MSBFirst);
        }
        else if (String.Compare(encod, Basic.Deprecated.EncodingFormats.GSM_AMR.ToString(), true) == 0)
        {
            raw = new Gardalor.Frames.Sound.RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(b));
        }


        if (raw == null)
        {
            return;
        }

        // Each audio frame is stamped before it is published, the same order used for video in
        // OnMjpegFrameReceived.
        FrameProviderBase2.StampFrame(raw);
        base.PublishSoundFrame(raw);
    }

    /// <summary>
    /// Returns early on null or empty data and does nothing more here; a derived class overrides it
    /// to use metadata.
    /// </summary>
    protected virtual void OnAudioMetadataReceived(byte[] b, bool c)// meta
    {
        if (b == null || b.Length == 0)
        {
            return;
        }
    }

    /// <summary>
    /// Same empty check as the metadata handler, with no further handling in this class.
    /// </summary>
    protected virtual void OnEventReceived(byte[] b)// async event
    {
        if (b == null || b.Length == 0)
        {
            return;
        }

    }

}

/// <summary>
/// Same flow as RtspFallbackFrameSource, but it connects only with the TCP client on the configured
/// Port, with no tunnel attempt and no port change.
/// </summary>
public abstract class RtspFrameSource : MjpegFrameSourceBase
{
    protected bool UseTcpFallback = false;
    protected RtspClientBase Client = null;
    protected bool EnableHttpTunnel = true;

    protected bool EnableKeepAlive = true;
    protected bool EnableAudioTrack = true;
    protected bool EnableVideoTrack = true;

    protected G711Decoder G711Granularizer = new G711Decoder(Gardalor.Frames.Sound.RawG711UFrame.Granularity());

    public RtspFrameSource(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) :
        base (conParams, subParams)
    {
    }

    protected override bool OpenStream()
    {
        MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType stream = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.None;

        if (conParams.IsSoundOn == true)
        {
            stream = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio;
        }
        else
        {
            stream = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly;
        }

        if (conParams.IsCamMDEnabled == true)
        {
            if (stream == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio)
            {
                stream = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata;
            }
            else
            {
                stream = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndMetadata;
            }
        }
        

        // Resets the stream counters before the client is built; the base result is ignored.
        base.OpenStream();
        
        Client = new RtspTcpClient2(conParams.Login, conParams.Password, stream, Host, Port, Path, conParams.IsNarrow, EnableKeepAlive, UseTcpFallback, EnableHttpTunnel, EnableVideoTrack, EnableAudioTrack, conParams.IsIpv6Enabled);
        return Client.Connect();
    }

    /// <summary>
    /// Clears Client even when Client.Disconnect throws, then rethrows.
    /// </summary>
    protected override void Disconnect()
    {
        try
        {
            if (Client != null)
            {
                Client.Disconnect();
                Client = null;
            }
        }
        catch (Exception ex)
        {
            Client = null;
            throw;
        }
        
    }

    protected override void RegisterCallbacks()
    {
        Client.SetCallbacks(OnVideoFrameReceived, OnSoundFrameReceived, OnAudioMetadataReceived, OnEventReceived);
    }

    protected virtual void OnVideoFrameReceived(byte[] b, bool c)// video
    {
        if (b == null || b.Length == 0)
        {
            return;
        }

        FrameRelay.Write(b, 0, b.Length);
    }

    /// <summary>
    /// Decodes audio the same way as RtspFallbackFrameSource: a 4-byte name length, the codec name
    /// and then the parameters, with unknown codecs dropped.
    /// </summary>
    protected virtual void OnSoundFrameReceived(byte[] b, bool c)// audio
    {
        if (b == null || b.Length == 0)
        {
            return;
        }

        int offset = BitConverter.ToInt32(Client.AudioFormat.Data, 0);
        string encod = System.Text.Encoding.UTF8.GetString(Client.AudioFormat.Data, 4, offset).Trim();

        Gardalor.Frames.Sound.RawSoundFrame raw = null;

        if (String.Compare(encod, Basic.Deprecated.EncodingFormats.AAC.ToString(), true) == 0)
        {
            string param = System.Text.Encoding.ASCII.GetString(Client.AudioFormat.Data, 4 + offset, Client.AudioFormat.Data.Length - 4 - offset);
            int config = int.Parse(ConfigParser.ExtractValue(param, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            int sizeLength = int.Parse(ConfigParser.ExtractValue(param, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int iIndexLength = int.Parse(ConfigParser.ExtractValue(param, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int iIndexDeltaLength = int.Parse(ConfigParser.ExtractValue(param, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int bitrate = 0;
            int.TryParse(ConfigParser.ExtractValue(param, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);

            raw = new Gardalor.Frames.Sound.RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(b), config, iIndexDeltaLength, iIndexLength, sizeLength, bitrate);
            
        }
        else if (String.Compare(encod, Basic.Deprecated.EncodingFormats.PCMU.ToString(), true) == 0)
        {
            byte[] pcm = this.G711Granularizer.Process(b);
            if (pcm == null)
            {
                return;
            }

            raw = new Gardalor.Frames.Sound.RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(pcm));
        }
        else if (String.Compare(encod, Basic.Deprecated.EncodingFormats.G726.ToString(), true) == 0)
        {
            string param = System.Text.Encoding.ASCII.GetString(Client.AudioFormat.Data, 4 + offset, Client.AudioFormat.Data.Length - 4 - offset);

            raw = new Gardalor.Frames.Sound.RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(b), int.Parse(param) * 1000, GBitOrder.MSBFirst);
        }
        else if (String.Compare(encod, Basic.Deprecated.EncodingFormats.GSM_AMR.ToString(), true) == 0)
        {
            raw = new Gardalor.Frames.Sound.RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(b));
        }


        if (raw == null)
        {
            return;
        }

        FrameProviderBase2.StampFrame(raw);
        base.PublishSoundFrame(raw);
    }

    protected virtual void OnAudioMetadataReceived(byte[] b, bool c)// meta
    {
        if (b == null || b.Length == 0)
        {
            return;
        }
    }

    protected virtual void OnEventReceived(byte[] b)// async event
    {
        if (b == null || b.Length == 0)
        {
            return;
        }

    }

}

/// <summary>
/// Sits under both RTSP sources. It owns FrameRelay, which turns written video bytes into MJPEG
/// frames through a callback, and it resets the stream identity on each open.
/// </summary>
public abstract class MjpegFrameSourceBase : FrameProviderBase2
{
    protected ConnectionEventKind FrameRelay = null;

    public MjpegFrameSourceBase(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) :
        base(conParams, subParams)
    {
        // FrameRelay is created once per source and kept across reconnects, and its
        // MjpegFrameReady handler is wired here, before any bytes can be written.
        FrameRelay = new ConnectionEventKind(ReferencedBytes);

        FrameRelay.MjpegFrameReady = new ConnectionEventKind.MjpegFrameHandler(OnMjpegFrameReceived);
    }

    protected override bool OpenStream()
    {
        // New stream and channel IDs with zeroed counters mark each opening as a fresh stream.
        StreamId = Guid.NewGuid();
        FrameIndex = 0;
        ChannelId = Guid.NewGuid();
        ChannelSequence = 0;
        return true;
    }

    /// <summary>
    /// Stamps the frame first and then publishes it.
    /// </summary>
    protected void OnMjpegFrameReceived(Gardalor.Frames.Video.RawMJPEGFrame f)
    {
        FrameProviderBase2.StampFrame(f);
        base.PublishVideoFrame(f);
    }
}
