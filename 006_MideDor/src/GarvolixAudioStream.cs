/*
 * Sends outgoing sound to the camera by holding one HTTP POST to audio.cgi open and writing each
 * frame's undecoded bytes into its request stream. OpenStream must run before ProcessSoundFrame,
 * because it creates the request and its stream; ClearSources disconnects the request.
 */
using System;
using System.Net.Sockets;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Cgi;

// ReSharper disable once CheckNamespace

internal class GarvolixAudioStream : SoundQueueStreamBase
{
    private RawHttpRequest _postAudioRequest;
    private NetworkStream _postAduiorequestStream;

    public GarvolixAudioStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(System.Threading.CancellationToken stopToken)
    {
        base.SetServerAndPort(80);

        CreatePostAudioRequest();

        return true;
    }

    protected override void ClearSources()
    {
        _postAudioRequest.Disconnect();
    }

    protected override void ProcessSoundFrame(RawSoundFrame rawFrame)
    {
        // Frames are written as they arrive, with no buffering or conversion here.
        _postAduiorequestStream.Write(rawFrame.UndecodedRefData.Buffer, rawFrame.UndecodedRefData.Offset, rawFrame.UndecodedRefData.Length);
    }

    private void CreatePostAudioRequest()
    {
        var request = new RawHttpRequest(base.ConParams, "/cgi-bin/audio.cgi?action=postAudio&httptype=singlepart&channel=1");

        request.Method = "POST";
        // The frames must already be G.711 A-law data, as this content type declares, and the
        // request uses digest authentication.
        request.ContentType = "Audio/G.711A";
        request.ContentLength = 9999999;
        request.AuthenticationType = WebRequestAuthenticationType.Digest;
        _postAudioRequest = request;
        _postAduiorequestStream = _postAudioRequest.SendRequest();
    }
}
