/*
 * Builds per-interval receiver parameters and adjusts frames from a template
 * ArchiveFramesReceiverParams given at construction. CreateParams keeps the template's playback
 * settings but targets the interval's channel at a single time point. ClampToRange keeps a time
 * inside an interval. AttachChannel marks a cloned frame with the template's channel as its
 * source.
 */
using System;
using Gardalor.ClientServer.ClientLib.Channels;

internal class ArchiveParamsFactory
{
    #region Поля и свойства.

    private readonly Gardalor.Archiving.ArchiveFramesReceiverParams _receiverParams;

    #endregion

    #region Конструкторы.

    public ArchiveParamsFactory(Gardalor.Archiving.ArchiveFramesReceiverParams receiverParams)
    {
        _receiverParams = receiverParams;
    }

    #endregion

    #region Открытые методы.

    public Gardalor.Archiving.ArchiveFramesReceiverParams CreateParams(ChannelArchiveInterval interval, DateTime time)
    {
        // Start and end links carry the same time and an empty channel id, so the request covers
        // one moment; the channel is taken from the interval instead.
        var startLink = new Gardalor.Archiving.FrameLink(Guid.Empty, time, null);
        var endLink = new Gardalor.Archiving.FrameLink(Guid.Empty, time, null);

        Gardalor.NewArchive.SearchTypes searchType;
        // The search direction depends on where the time sits, compared with exact equality. For
        // interval 10:00–11:00, 10:00 gives RightToLeft, 11:00 gives LeftToRight, and 10:30 or a
        // time one tick off a boundary gives Precisely.
        if (time == interval.GetStart())
            searchType = Gardalor.NewArchive.SearchTypes.RightToLeft;
        else if (time == interval.GetEnd())
            searchType = Gardalor.NewArchive.SearchTypes.LeftToRight;
        else searchType = Gardalor.NewArchive.SearchTypes.Precisely;

        return new Gardalor.Archiving.ArchiveFramesReceiverParams(_receiverParams.GroupId, interval.GetChannelId(), startLink, endLink,
            _receiverParams.SessionId, _receiverParams.IsForward,
            _receiverParams.Speed, _receiverParams.CanSkipFrames,
            _receiverParams.ForceOnlyI, _receiverParams.ForceOnlyIfromDb,
            _receiverParams.OneVideoFrameOnly, searchType, _receiverParams.DisableOldArchive);

    }

    /// <summary>
    /// Получает время в пределах интервала
    /// </summary>
    /// <param name="interval">Видеоинтервал</param>
    /// <param name="time">Время</param>
    /// <returns>Время в пределах интервала</returns>
    public DateTime ClampToRange(ChannelArchiveInterval interval, DateTime time)
    {
        // For interval 10:00–11:00, 09:50 becomes 10:00, 11:05 becomes 11:00 and 10:20 is returned
        // unchanged.
        if (time < interval.GetStart()) return interval.GetStart();
        if (time > interval.GetEnd()) return interval.GetEnd();
        return time;
    }

    /// <summary>
    /// Копирует фрейм и изменяет его ID источника, соответствующий текущему каналу.
    /// </summary>
    public FrameBatchMessage AttachChannel(FrameBatchMessage frame)
    {
        if (frame == null)
            throw new ArgumentNullException("frameWithReqIdEx");
        // Changes are made on the result of Clone. A non-null header gets the template's channel
        // id as srcid. A non-null frame is replaced by a new FrameRef over the same
        // FrameWithDepends, tagged with that channel id.
        var copy = frame.Clone();
        if (copy.Header != null)
            copy.Header.srcid = _receiverParams.ChannelId;
        if (copy.frame != null)
        {
            var frameRef = new Gardalor.RealTimeFrameProviding.FrameRef(copy.frame.FrameWithDepends,
                                                              _receiverParams.ChannelId);
            copy.frame = frameRef;
        }

        return copy;
    }

    #endregion
}
