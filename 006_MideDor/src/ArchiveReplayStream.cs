/// <summary>
/// Plays back archive video with a reverse mode: when the sub-stream's Forward flag is false, the
/// speed, search URL, reader, timeout and frame handling are replaced, and otherwise each override
/// defers to the base. In reverse, the search and the reader both cover the span from midnight of
/// the day before archiveTime up to archiveTime. Only I-frames are passed on, and each one moves
/// archiveTime back by frameDuration. fragmentIndex follows the fragment holding the position and
/// moves down as playback crosses fragment starts.
/// </summary>
public class ArchiveReplayStream : PsiaArchiveFrameProvider
{
    public ArchiveReplayStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.ArchiveSubStreamParameters subParams):
        base(conParams, subParams)
    { }

    protected override PsiaArchiveSearcher CreateArchiveSearcher(string b)
    {
        return new PositionSearchTrack(conParams, b);
    }

    protected override string GetSpeedCommand()
    {
        if (ArchiveSubParams.Forward != false)
        {
            return base.GetSpeedCommand();
        }
        // Fixed reverse speed returned whenever Forward is false.
        return "-1.000";
    }

    protected override string BuildSearchUrl()
    {
        if (ArchiveSubParams.Forward == false)
        {
            // The query window runs from the start of the previous day to the current archive
            // position, both written in local time.
            string s = trackInfo.Path +
                       "?starttime=" +
                       GetPreviousDayStart(archiveTime).ToLocalTime().ToString("yyyyMMddTHHmmss.ffffZ") +
                       "&endtime=" +
                       archiveTime.ToLocalTime().ToString("yyyyMMddTHHmmss.ffffZ");
            return s;
        }
        return base.BuildSearchUrl();
    }

    protected override ArchiveReaderBase CreateArchiveReader(ArchiveRequestParameters b)
    {
        if (ArchiveSubParams.Forward == false)
        {
            // The reader gets the same window as the search URL.
            return new ArchiveFrameRequest(b,
                                           archiveClient,
                                           GetPreviousDayStart(archiveTime),
                                           archiveTime.ToLocalTime(),
                                           frameReceiver,
                                           null,
                                           null);
        }
        return base.CreateArchiveReader(b);
    }

    protected override void ProcessFrame(Gardalor.Frames.Video.RawVideoFrame b)
    {
        if (ArchiveSubParams.Forward == false)
        {
            // Frames other than H.264 I-frames are dropped in reverse, so only key frames are
            // shown.
            if (b is Gardalor.Frames.Video.RawH264IFrame)
            {
                // With frameDuration 40, a position of 12:00:00.000 becomes 11:59:59.960.
                archiveTime = archiveTime.AddMilliseconds(-frameDuration);
                lastFrameTime = archiveTime;
                var fragmentAfter = GetFragment(fragmentIndex);
                var fragmentBefore = GetFragment(fragmentIndex - 1);
                // Steps to the earlier fragment only when the two fragments differ and the
                // position has moved more than fragmentTolerance before the later fragment's
                // start.
                if ((fragmentAfter.StartTime != fragmentBefore.StartTime) && (lastFrameTime.Add(fragmentTolerance) < fragmentAfter.StartTime))
                {
                    // If the fragments are not contiguous, the reader restarts and the position
                    // jumps to the earlier fragment's end, skipping the gap.
                    if (fragmentAfter.StartTime != fragmentBefore.EndTime)
                    {
                        archiveReader.Restart();
                        archiveTime = fragmentBefore.EndTime;
                    }
                    --fragmentIndex;
                }
                b.TimeStamp = lastFrameTime;
                OnFrameReceived(b);
            }
            return;
        }
        base.ProcessFrame(b);
    }

    /// <summary>
    /// Drops the time of day and goes back one day, so 14:30 on the 1st of a month gives midnight
    /// on the last day of the previous month, with Kind Unspecified.
    /// </summary>
    private System.DateTime GetPreviousDayStart(System.DateTime b)
    {
        int year = b.Year;
        int month = b.Month;
        int day = b.Day;
        var dateTime = new System.DateTime(year, month, day).AddDays(-1.0);
        return dateTime;
    }

    protected override System.TimeSpan GetRequestTimeout()
    {
        if (ArchiveSubParams.Forward == false)
        {
            // Reverse requests wait 10 seconds before timing out.
            return new System.TimeSpan(0, 0, 0, 10);
        }
        return base.GetRequestTimeout();
    }
}
