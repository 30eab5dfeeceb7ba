/*
 * Connects to a camera over RTSP, first with an RtspVideoSource on the address's port (default
 * "80") and, if that start fails, once more with an RtspCodecConfigStream (default "554").
 * DoInitializeDataProcessing then creates video and sound frame sources that forward to the base
 * frame handlers, and hands the client three callbacks. On every audio frame, the session's stream
 * description selects the decoder configuration. All methods share _client, so StartStreaming must
 * succeed before data processing starts, and DoReleaseNetworking clears the field.
 */
using System;
using System.Text;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;
using Basic.Deprecated;
using Basic.Utils.Network;
using MideDor.DevCon.CALLEVEL.Basic.RTP.Core;

public abstract class FallbackRtpStreamSource : Mpeg4StreamBase6
{
    protected RtspClientBase12 _client;
    private VideoFrameSource _videoCompositeStreamer;
    private SoundFrameSource _audioCompositeStreamer;
    /// <summary>
    /// Passed to every client constructor, so a subclass must set it before StartStreaming runs.
    /// </summary>
    protected bool UseMetadata = true;
    private readonly CameraSettings _preloader = new ChunkSink();

    public FallbackRtpStreamSource(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool StartStreaming(CancellationToken token)
    {
        base.StartStreaming(token);
        bool result = false;
        // The port is read from the configured address, with "80" supplied as the default value,
        // and ContentBase is rebuilt from that port.
        _httpPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        ContentBase = string.Format("rtsp://{0}:{1}{2}", host, _httpPort, Path2);
        if (conParams.IsSoundOn)
        {
            _client = new RtspVideoSource(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio, host, _httpPort, Path2, conParams.IsNarrow, UseMetadata, conParams.IsIpv6Enabled);
        }
        else
        {
            _client = new RtspVideoSource(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, host, _httpPort, Path2, conParams.IsNarrow, UseMetadata, conParams.IsIpv6Enabled);
        }
        result = _client.Start();
        // After a failed first start, the connection is retried once with another client type and
        // a "554" default port. The second Start result is returned as the final answer, with no
        // further attempt.
        if (!result)
        {
            Logger.Log("Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP.");
            _httpPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "554"));
            ContentBase = string.Format("rtsp://{0}:{1}{2}", host, _httpPort, Path2);
            if (conParams.IsSoundOn)
            {
                _client = new RtspCodecConfigStream(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio, host, _httpPort, Path2, conParams.IsNarrow, UseMetadata, conParams.IsIpv6Enabled);
            }
            else
            {
                _client = new RtspCodecConfigStream(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, host, _httpPort, Path2, conParams.IsNarrow, UseMetadata, conParams.IsIpv6Enabled);
            }
            result = _client.Start();
        }
        return result;
    }

    protected override void DoReleaseNetworking()
    {
        try
        {
            if (_client != null)
            {
                _client.CloseConnections();
                _client = null;
            }
        }
        catch (Exception)
        {
            // The field is cleared before rethrowing, so a later release will not try to close a
            // client whose close already failed.
            _client = null;
            throw;
        }
    }

    protected override void DoInitializeDataProcessing(CancellationToken token)
    {
        // Both sources are subscribed before StartReceiving so that frames arriving at once
        // already reach the base handlers. _client must have been set by a successful
        // StartStreaming.
        _videoCompositeStreamer = new VideoFrameSource(ReferencedBytesFactory);
        _videoCompositeStreamer.Timer += base.OnFrame;
        _audioCompositeStreamer = new SoundFrameSource(ReferencedBytesFactory);
        _audioCompositeStreamer.Timer += base.OnSoundFrame;
        _client.StartReceiving(new Action<byte[], bool>(OnVideoFrame), new Action<byte[], bool>(OnAudioFrame), new Action<byte[]>(OnAudioIndexFrame), token);
    }

    protected virtual void OnVideoFrame(byte[] data, bool isIframe)
    {
        // A null or empty video payload is not decoded, but it still refreshes the video source's
        // statistics.
        if (data == null || data.Length == 0)
        {
            _videoCompositeStreamer.RefreshStatistics();
            return;
        }
        _videoCompositeStreamer.RecoverFrom(data, isIframe, _preloader);
    }

    protected virtual void OnAudioFrame(byte[] data, bool isIframe)
    {
        if (data == null || data.Length == 0)
        {
            return;
        }
        // The description begins with a 4-byte Int32 length, followed by that many UTF-8 bytes of
        // format name and then format parameters. For example, length 5 puts the name in bytes 4–8
        // and the parameters from byte 9 to the end.
        int length = BitConverter.ToInt32(_client.Session.StreamDescription, 0);
        string startValue = Encoding.UTF8.GetString(_client.Session.StreamDescription, 4, length);
        // Names are compared case-insensitively. A format that matches none of the four branches
        // drops the frame silently.
        if (string.Compare(startValue, EncodingFormats.MP2L3.ToString(), true) == 0)
        {
            string config = Encoding.UTF8.GetString(_client.Session.StreamDescription, 4 + length, _client.Session.StreamDescription.Length - 4 - length);
            string sConfig = KeyValueParser.GetFieldValue(config, "config", new char[] { '=' }, new char[] { ';' });
            // SizeLength, IndexLength and IndexDeltaLength must be present and numeric, or
            // int.Parse throws. A missing or malformed bitrate becomes 0 through TryParse.
            int sizeLength = int.Parse(KeyValueParser.GetFieldValue(config, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int indexLength = int.Parse(KeyValueParser.GetFieldValue(config, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexDeltaLength = int.Parse(KeyValueParser.GetFieldValue(config, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int bitrate;
            int.TryParse(KeyValueParser.GetFieldValue(config, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);
            _audioCompositeStreamer.RecoverFrom(data, new AacConfig(sConfig, indexDeltaLength, indexLength, sizeLength, bitrate));
            return;
        }
        if (string.Compare(startValue, EncodingFormats.G711Alaw.ToString(), true) == 0)
        {
            _audioCompositeStreamer.RecoverFrom(data, new G711UCodec());
            return;
        }
        if (string.Compare(startValue, EncodingFormats.RawSigned16Le.ToString(), true) == 0)
        {
            // The parameter text is a single integer scaled by 1000, so "8" becomes 8000 for the
            // first codec argument.
            string sampleRate = Encoding.UTF8.GetString(_client.Session.StreamDescription, 4 + length, _client.Session.StreamDescription.Length - 4 - length);
            _audioCompositeStreamer.RecoverFrom(data, new G726Codec(int.Parse(sampleRate) * 1000, GBitOrder.Little, 8000));
            return;
        }
        if (string.Compare(startValue, EncodingFormats.RawSigned8.ToString(), true) == 0)
        {
            _audioCompositeStreamer.RecoverFrom(data, new AlternateAudioConfig());
        }
    }

    /// <summary>
    /// Empty by default; subclasses override it to handle the client's third callback.
    /// </summary>
    protected virtual void OnAudioIndexFrame(byte[] data)
    {
    }
}
