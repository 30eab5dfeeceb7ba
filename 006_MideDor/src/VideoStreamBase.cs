/*
 * Sends each chunk from a camera's data stream straight into a video decoder or a sound
 * dispatcher. OpenStream splits the connection address into host, port and optional text.
 * PlaybackLoop creates the decoder and dispatcher, hooks them to the base frame and sound
 * handlers, and subscribes to _rtspClient, whose callbacks pass every chunk on through the raw
 * codec without merging. _rtspClient must be assigned by a derived class before PlaybackLoop, and
 * ClearSources disposes and nulls it.
 */
using System;
using System.Net;
using System.Threading;

using Gardalor.RealTimeFrameProviding;

using Basic.Data;
using Basic.Utils.Network;

public abstract class VideoStreamBase : CameraStreamBase
{
    private VideoStreamDecoder _videoSource;
    private AudioFrameDispatcher _soundSource;
    protected DataChunkSource _rtspClient;
    private readonly VideoCodec2 _chunkSink = new RawVideoCodec();
    private readonly G711UCodec _soundCodec = new G711UCodec();

    public VideoStreamBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }

    protected override bool OpenStream(CancellationToken token)
    {
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Address, conParams.Address);
        // When the address has no port this falls back to "80"; a non-numeric port throws from
        // int.Parse.
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        auxiliaryText = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.OptionalPart, string.Empty);
        return true;
    }

    protected override void ClearSources()
    {
        if (_rtspClient != null)
        {
            _rtspClient.Dispose();
            _rtspClient = null;
        }
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        _videoSource = new VideoStreamDecoder(memoryManager);
        _videoSource.FrameReceived += OnFrame;
        _soundSource = new AudioFrameDispatcher(memoryManager);
        _soundSource.SoundReady += OnSound;
        // Subscribe is given the token, so stopping playback runs through that token, not through
        // this method.
        _rtspClient.Subscribe(OnVideoProviderContentData, OnVideoProviderSoundData, token);
    }

    protected virtual void OnVideoProviderContentData(ByteDataChunk chunk, byte contentType)
    {
        // A null or empty chunk only flushes the decoder and is not forwarded.
        if (chunk == null || chunk.Length <= 0)
        {
            _videoSource.Flush();
            return;
        }

        // Content type 0 marks a chunk as non-key; 1 and any other value leave it as key.
        bool isKey = true;

        switch (contentType)
        {
            case 0:
                isKey = false;
                break;

            case 1:
                isKey = true;
                break;
        }

        // Each chunk is decoded on its own with its own key flag, so types 0 then 1 give a non-key
        // frame followed by a key frame.
        _videoSource.SendFrame(chunk, isKey, _chunkSink);
    }

    protected virtual void OnVideoProviderSoundData(ByteDataChunk chunk, byte contentType)
    {
        // Sound chunks are dropped while sound is off in the connection parameters.
        if (chunk == null || !conParams.IsSoundOn)
        {
            return;
        }

        _soundSource.SubmitSound(chunk, _soundCodec);
    }

    protected bool DetectDataPort()
    {
        try
        {
            string body = string.Format("%7B%22username%22%3A%22{0}%22%2C%22talktype%22%3A%221%22%2C%22logintype%22%3A%220%22%7D", credentials.UserName);
            string response = CameraHttpClient3.SendRequest(credentials, string.Format("http://{0}:{1}/olp.js", ipAddress, port), body);
            string portValue = ResponseParser.GetFieldValue(response, "SetHostPort' value", new char[] { '=' }, new char[] { '>' });
            // An absent field or a non-numeric port value throws and is handled by the catch.
            port = int.Parse(portValue);
            return true;
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError(ex, "Ошибка при определинии порта для передачи данных");
            // Any error is logged and replaced by port 37777, and the method still reports true.
            port = 37777;
            return true;
        }
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var credentials = new NetworkCredential(conParams.Login, conParams.Password);

        string cgiAddr = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Address, conParams.Address);
        // int.Parse throws here when the address carries a non-numeric port.
        int cgiPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
    }
}
