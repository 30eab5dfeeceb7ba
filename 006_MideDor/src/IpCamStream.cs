/*
 * Builds the stream URL: profile 1 for the main stream, profile 2 for any other stream type, with
 * audiostream=0 in every case.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;

class IpCamStream : DLinkFrameProvider
{
    public IpCamStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) 
    {
    }

    protected override string BuildStreamUrl(string path)
    {
        return "/ipcam/stream.cgi?nowprofileid=" + (SubParams.StreamType == Gardalor.StreamTypes.Main ? "1" : "2") + "&audiostream=0";
    }
}
