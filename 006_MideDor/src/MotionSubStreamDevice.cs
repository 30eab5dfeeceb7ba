using System.IO;
using System.Threading;
using System.Windows;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Written (part dlinkwise26; the base of MideDorSubstream.cs' MotionEventStream3, the Techwin motion monitor the
/// Samsung plug-in maps to its motion stream, declared nowhere): one HTTP GET of the subclass's address held open
/// (PrepareConnection), its body handed to the subclass's pattern (CreateMotionPattern) and read by ReadMotionEvents;
/// SendMoveZones reports motion in the given zones, or its end when none are given.
/// </summary>
public abstract class MotionSubStreamDevice : CameraStreamBase
{
    private HttpStreamClient _client;

    protected MotionSubStreamDevice(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    /// <summary>The body of the open monitor request, which the subclass's pattern reads.</summary>
    protected Stream EndFrameParser
    {
        get { return _client.ResponseStream; }
    }

    protected abstract void ReadMotionEvents(CancellationToken t);

    protected abstract ParserParameters CreateMotionPattern();

    /// <summary>Opens the GET of auxiliaryText on ipAddress:port that the subclass set.</summary>
    protected virtual bool PrepareConnection(CancellationToken t)
    {
        _client = new HttpStreamClient(ipAddress, port, auxiliaryText, credentials, false, new HttpRequestSettings(), UsesIpv6);
        _client.Open();
        return true;
    }

    protected override bool OpenStream(CancellationToken token)
    {
        return PrepareConnection(token);
    }

    protected override void ClearSources()
    {
        if (_client != null)
            _client.Close();
    }

    protected override ParserParameters CreateRtpParser()
    {
        return CreateMotionPattern();
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        ReadMotionEvents(token);
    }

    protected void SendMoveZones(params Rect[] zones)
    {
        if (zones.Length > 0)
            OnMotionDetected(zones);
        else
            OnNoMotionDetected();
    }
}
