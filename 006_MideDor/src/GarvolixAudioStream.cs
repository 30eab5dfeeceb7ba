using System;
using System.Net.Sockets;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Cgi;

// ReSharper disable once CheckNamespace

internal class GarvolixAudioStream : AudioStreamBase
{
    private RequestSettings _postAudioRequest;
    private NetworkStream _postAduiorequestStream;

    public GarvolixAudioStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool StartConnection(System.Threading.CancellationToken stopToken)
    {
        base.SetPort(80);

        CreatePostAudioRequest();

        return true;
    }

    protected override void EndRequest()
    {
        _postAudioRequest.Close();
    }

    protected override void SendFrame(RawSoundFrame rawFrame)
    {
        _postAduiorequestStream.Write(rawFrame.UndecodedRefData.Buffer, rawFrame.UndecodedRefData.Offset, rawFrame.UndecodedRefData.Length);
    }

    private void CreatePostAudioRequest()
    {
        var request = new RequestSettings(base.ConParams, "/cgi-bin/audio.cgi?action=postAudio&httptype=singlepart&channel=1");

        request.SetMethod("POST");
        request.SetContentType("Audio/G.711A");
        request.SetContentLength(9999999);
        request.SetAuthenticationType(WebRequestAuthenticationType.DigestAuthentication);
        _postAudioRequest = request;
        _postAduiorequestStream = _postAudioRequest.GetRequestStream();
    }
}
