/*
 * Plays recorded video from the device over RTSP. FindArchiveFragments asks the archive client for
 * fragments and keeps the list. GetRequestPath later reads the entry at CurrentArchivePieceNumber
 * from that list, so a search must run before any path is built. CreateRtspSession passes the base
 * class's playback window and request URI to a replay session whose response reader returns null
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp.Rtsp;

class ArchiveReplayStream : ArchiveStreamBase2
{
    private readonly UniviewArchiveClient _archiveQueryProcessor;
    //  URL RTSP ресурсов записи
    //  Обозначения:
    //  c – номер канала;
    //  b – начало временного периода;
    //  e – конец временного периода;
    // Примечание: временной интервал представляет собой десятичное представление количества секунд, прошедших с 00:00:00 1 января 1970 года.
    // Replay URL
    // "/c1/b00000000000/e00000000009/replay/"

    private List<ArchiveFragment> _ArchivePieces;

    public ArchiveReplayStream(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams) : base(conParams, archiveSubParams)
    {
        _archiveQueryProcessor = new UniviewArchiveClient(conParams);

        Logger2.SetConnectionOrder(RtspProtocolConnectionOrder.Default);
    }

    protected override int RtspPort()
    {
        return 554;
    }

    protected override string GetRequestPath()
    {
        // Requires FindArchiveFragments to have filled the list and the piece index to lie within
        // it.
        ArchiveFragment currentArchPiece = _ArchivePieces[CurrentArchivePieceNumber];

        DateTime startTime = currentArchPiece.StartTime;
        DateTime endTime = currentArchPiece.EndTime;

        // Both bounds become whole seconds, so for channel 2 with bounds 1000 and 2000 the path is
        // /c2/b1000/e2000/replay/.
        long beginInSeconds = TimeConverter.ToUnixTimeSeconds(startTime);
        long endInSeconds = TimeConverter.ToUnixTimeSeconds(endTime);

        //rtsp://<IP>[:port]/c<channel_no>/b<begin_time>/e<end_time>/replay/
        string result = string.Format("/c{0}/b{1}/e{2}/replay/", conParams.ChannelNum, beginInSeconds, endInSeconds);
        return result;
    }

    protected override List<ArchiveFragment> FindArchiveFragments(DateTime startTime, DateTime endTime)
    {
        // The result is kept for GetRequestPath, and a new search replaces the list that piece
        // numbers index into.
        _ArchivePieces = _archiveQueryProcessor.FindArchiveFragments(startTime, endTime);
        return _ArchivePieces;
    }

    protected override TimeSpan GetFrameDelay()
    {
        return TimeSpan.FromSeconds(1);
    }

    protected override string GetPlaybackSpeedCommand()
    {
        if (ArchiveSubParams.Forward == true)
        {
            // Invariant culture keeps a dot as the decimal separator, so 0.25 is sent as 0.25
            // whatever the locale.
            return ArchiveSubParams.Speed.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        // Reverse play always sends a negative value, and any speed up to 1 collapses to -1.000.
        // So 0.5 gives -1.000, while 4 gives -4.
        return (ArchiveSubParams.Speed <= 1) ? "-1.000" : "-" + ArchiveSubParams.Speed.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    protected override RtspSession CreateRtspSession(ArchiveRequest request)
    {
        return new RtspReplaySession(request, TcpClientFactory, PlaybackStartTime, PlaybackEndTime, RequestUri);
    }
}

class RtspReplaySession : ReplayRequestBase
{
    public RtspReplaySession(ArchiveRequest request,
                             ITcpClientFactory tcpClientFactory,
                             DateTime startTime,
                             DateTime endTime,
                             string requestUri)
        : base(request, tcpClientFactory, startTime, endTime, requestUri, null, null)
    { }

    /// <summary> Чтение ответа на RTSP команду. </summary>
    /// <param name="commandNumber"> Номер команды. </param>
    /// <param name="cmd"> Тип RTSP команды. </param>
    /// <returns> Ответ на RTSP команду. </returns>
    protected override string ReadRtspResponse(int commandNumber, RtspCommandType cmd)
    {
        try
        {
            // A missing connection or stream yields null rather than an exception, so the caller
            // must handle a null answer.
            if (RtspConnection2?.GetStream() != null)
            {
                return RtspSession.ReadRtspCommandAnswer(RtspConnection2.GetStream(), RX_timeout, commandNumber, cmd, true);
            }
            return null;
        }
        catch (Exception ex)
        {
            // Read failures are logged and reported as null, the same result as a missing stream.
            Logger.WriteException(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }
}
