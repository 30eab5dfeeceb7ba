/*
 * Plays a PSIA archive stream that can also run backwards. When ArchiveSubParams.Forward is false,
 * each override switches to reverse handling: scale -1.000, and a request window running from
 * midnight of the day before the current start up to that start. It also sets a 10-second frame
 * duration and keeps only I-frames, stamping them by moving back through the fragment list. When
 * Forward is true, every override simply defers to the base stream.
 */
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using System;

public class ForwardArchiveStream : PsiaArchiveStream
{
    public ForwardArchiveStream(ConnectionParameters conParams, ArchiveSubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override PsiaDeviceClient CreateDeviceClient()
    {
        return new SearchResultPositionProvider(conParams);
    }

    protected override string GetScale()
    {
        // A negative scale asks the device for reverse playback.
        if (ArchiveSubParams.Forward == false)
        {
            return "-1.000";
        }

        return base.GetScale();
    }

    protected override string GetMediaPath()
    {
        if (ArchiveSubParams.Forward == false)
        {
            // The window ends at the current start and begins at the corrected earlier midnight,
            // so the device returns everything before the point being played.
            return $"{srvMgr.Path}?starttime={GetCorrectedStartDate(ActualStartTime).ToLocalTime().ToString("yyyyMMddTHHmmss.ffffZ")}" +
                $"&endtime={ActualStartTime.ToLocalTime().ToString("yyyyMMddTHHmmss.ffffZ")}";
        }

        return base.GetMediaPath();
    }

    protected override RtspConnectionBase CreateTcpTransport(ArchiveStreamSettings sdpLinks)
    {
        if (ArchiveSubParams.Forward == false)
        {
            return new RtspPlayRequest(sdpLinks, tcpClientFactory, GetCorrectedStartDate(ActualStartTime), ActualStartTime.ToLocalTime(),
                ScaleText, null, null);
        }

        return base.CreateTcpTransport(sdpLinks);
    }

    protected override void OnFrameReceived(Gardalor.Frames.Video.RawVideoFrame rawFrame)
    {
        if (ArchiveSubParams.Forward == false)
        {
            //если создался очередной I-кадр, который можно начать воспроизводить
            if (rawFrame is RawH264IFrame)
            {
                // The time is computed from the start before any jump below. The frame pushed here
                // therefore keeps the old base even when ActualStartTime moves.
                CurrentFrameTime = ActualStartTime.AddMilliseconds(CurrentOffsetMs);
                ArchiveFragment fRagmentAfter = GetFragment(FragmentIndex);
                ArchiveFragment fRagmentBefore = GetFragment(FragmentIndex - 1);

                // The 10-second frame duration acts as a margin. If this frame plus that margin is
                // already earlier than the current fragment's start, playback has crossed into the
                // previous fragment.
                if (fRagmentAfter.StartTime != fRagmentBefore.StartTime &&
                    (CurrentFrameTime.Add(FrameDuration) < fRagmentAfter.StartTime))
                {
                    // A gap lies between the two fragments, so the receiver resyncs and the base
                    // time jumps to the end of the earlier fragment.
                    if ((fRagmentAfter.StartTime != fRagmentBefore.EndTime))
                    {
                        ((InterleavedRtspReceiver)eventSource).RequestResync();
                        ActualStartTime = fRagmentBefore.EndTime;
                    }

                    FragmentIndex--;
                }

                rawFrame.TimeStamp = CurrentFrameTime;
                PushFrame(rawFrame);
            }

            return;
        }

        base.OnFrameReceived(rawFrame);
    }

    protected override TimeSpan GetFrameDuration()
    {
        if (ArchiveSubParams.Forward == false)
        {
            // In reverse mode only I-frames are pushed, so each pushed frame stands for a longer
            // stretch of time.
            return new TimeSpan(0, 0, 0, 10);
        }

        return base.GetFrameDuration();
    }


    // в этом методе мы корректируем дату начала интервала
    // Почему-то камера отдает на 1 день меньше
    private static DateTime GetCorrectedStartDate(DateTime b)
    {
        int year = b.Year;
        int month = b.Month;
        int day = b.Day;

        // The time of day is dropped, so 14:30 on any day becomes 00:00 on the day before.
        DateTime requiredTime = new DateTime(year, month, day).AddDays(-1);

        return requiredTime;
    }
}
