/*
 * Holds the parameters of one streaming session as public fields that implementations fill in and
 * read. It also declares three abstract request operations, each taking a URL part and a TLS flag.
 */
using Gardalor.RealTimeFrameProviding;
using MideDor.Client.Basic.Primitives;
using MideDor.Client.Infrastructure.VideoChannelsCrutch;
using MideDor.DevCon.BaseModules;
using MideDor.DevCon.BaseModules.EnumsCore;
using MideDor.DevCon.Basic.Logging;
using MideDor.DevCon.Trendnet.Basic.RTP.Core;


public abstract class StreamSessionBase
{
    public string Host;
    public string UserName;
    /// <summary>
    /// 96 and 97 lie in the dynamic RTP payload-type range and serve as defaults for video and
    /// audio.
    /// </summary>
    public int PayloadTypeVideo = 96;
    public int Width;
    public int PayloadTypeAudio = 97;
    public int Height;
    public int FrameRate;
    public int VideoPort;
    public int AudioPort;
    public int Channel;
    public int Bitrate;
    public int SessionId;
    public string Path;
    public string Query;
    public string Realm;
    public string AuthToken;
    public string Encoding;
    public string Boundary;
    public byte[] Payload;
    public string Title;
    public RtspStreamType PrimaryStreamType;

    public RtspStreamType SecondaryStreamType;

    public abstract bool ExecuteCommand(string urlPart, bool useTls);
    public abstract bool ExpectResponse(string urlPart, bool useTls);
    public abstract bool ReadResponse(string urlPart, bool useTls);
}
