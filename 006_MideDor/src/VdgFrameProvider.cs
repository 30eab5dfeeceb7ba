using System;
using System.Threading;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The sound the server sends to a VDG camera (the output sound of the BRINEVAN ABC-i 2xx type, MacroscopPlugin24, and
/// of the CO type, MacroscopPlugin20, both registered as G.711 mu-law at 8 kHz): each queued frame is posted to the
/// camera's /SendStream.cgi?Audio=0, the sending counterpart of the sound stream's /GetStream.cgi?Audio=0 (no file gives
/// the path).
/// </summary>
public class VdgFrameProvider : SoundQueueStreamBase
{
    private readonly CgiWebClient _client = new CgiWebClient(false);

    public VdgFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken token)
    {
        SetServerAndPort(80);
        return true;
    }

    protected override void ClearSources()
    {
        ClearQueue();
    }

    protected override void ProcessSoundFrame(RawSoundFrame frame)
    {
        var data = frame.UndecodedRefData;
        var body = new byte[data.Length];
        Buffer.BlockCopy(data.Buffer, data.Offset, body, 0, data.Length);
        var postData = new WebRequestData(body);
        postData.ContentType = "audio/basic";
        _client.DownloadString(WebRequestFactory.CreatePostRequest(new RequestSettings(ConParams, "/SendStream.cgi?Audio=0")), postData, null, null);
    }
}
