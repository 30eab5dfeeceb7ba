/*
 * Opens one RTSP connection through an RtspPlainStream, using the host, port and path kept by the
 * base class and choosing video-and-audio or video-only by the sound setting.
 * DoInitializeDataProcessing then builds video and sound frame sources wired to the base frame
 * handlers and passes the client three callbacks. Each audio frame is decoded with a configuration
 * chosen from the session's stream description. StartClient must succeed first, because
 * StartReceiving and the callbacks use _client.
 */
using System;
using System.Text;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;
using Basic.Deprecated;
using MideDor.DevCon.CALLEVEL.Basic.RTP.Core;

public abstract class LiveCompositeStream : MjpegStreamSource2
{
    protected RtspClientBase12 _client;
    private VideoFrameSource _videoCompositeStreamer;
    private SoundFrameSource _audioCompositeStreamer;
    protected bool UseMetadata = true;
    private readonly CameraSettings _preloader = new ChunkBuffer();

    public LiveCompositeStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool StartClient(CancellationToken token)
    {
        base.StartClient(token);
        if (conParams.IsSoundOn)
        {
            _client = new RtspPlainStream(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio, host, _httpPort, Path2, conParams.IsNarrow, UseMetadata, conParams.IsIpv6Enabled);
        }
        else
        {
            _client = new RtspPlainStream(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, host, _httpPort, Path2, conParams.IsNarrow, UseMetadata, conParams.IsIpv6Enabled);
        }
        // Start's result is returned as is; no retry with another client type is attempted.
        return _client.Start();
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
            // Even when CloseConnections throws, the field is cleared before rethrowing, so a
            // later release does not reuse a failed client.
            _client = null;
            throw;
        }
    }

    protected override void DoInitializeDataProcessing(CancellationToken token)
    {
        _videoCompositeStreamer = new VideoFrameSource(ReferencedBytesFactory);
        // Subscribing before StartReceiving lets the earliest frames reach the base handlers.
        _videoCompositeStreamer.Timer += base.OnFrame;
        _audioCompositeStreamer = new SoundFrameSource(ReferencedBytesFactory);
        _audioCompositeStreamer.Timer += base.OnSoundFrame;
        _client.StartReceiving(new Action<byte[], bool>(OnVideoFrame), new Action<byte[], bool>(OnAudioFrame), new Action<byte[]>(OnAudioIndexFrame), token);
    }

    protected virtual void OnVideoFrame(byte[] data, bool isIframe)
    {
        // Null or empty video payloads are dropped with no other effect.
        if (data == null || data.Length == 0)
        {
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
        // The first 4 bytes give the Int32 byte length of the UTF-8 format name that follows, and
        // the bytes after the name hold the parameters. For example, length 4 means name bytes 4–7
        // and parameters from byte 8.
        int length = BitConverter.ToInt32(_client.Session.StreamDescription, 0);
        string startValue = Encoding.UTF8.GetString(_client.Session.StreamDescription, 4, length);
        // The match ignores case, and formats matching no branch drop the frame.
        if (string.Compare(startValue, EncodingFormats.MP2L3.ToString(), true) == 0)
        {
            string config = Encoding.UTF8.GetString(_client.Session.StreamDescription, 4 + length, _client.Session.StreamDescription.Length - 4 - length);
            string sConfig = KeyValueParser.GetFieldValue(config, "config", new char[] { '=' }, new char[] { ';' });
            // These three fields must parse as integers or the callback throws, while bitrate
            // falls back to 0.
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
            // The parameter text is one integer multiplied by 1000, so "16" gives 16000.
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
    /// Does nothing unless a subclass overrides it.
    /// </summary>
    protected virtual void OnAudioIndexFrame(byte[] data)
    {
    }
}
