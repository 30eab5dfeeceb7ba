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

    protected override string GetSpeedText()
    {
        // Reverse playback is requested with speed -1; forward playback keeps the base speed.
        if (ArchiveSubParams.Forward == false)
        {
            return "-1.000";
        }

        return base.GetSpeedText();
    }

    protected override string _Wo9D6XDf3P2ISebiqIAvkINo2SkA()
    {
        if (ArchiveSubParams.Forward == false)
        {
            // The start date is moved a day back to cover the day the device leaves out; the end
            // is the current playback point.
            return $"{_TZh7lDoba0zusTAS6oGvg9o8ioB.Path}?starttime={GetCorrectedStartDate(_nyhE8feFo0nvOAsraoIGmEtVSfi).ToLocalTime().ToString("yyyyMMddTHHmmss.ffffZ")}" +
                $"&endtime={_nyhE8feFo0nvOAsraoIGmEtVSfi.ToLocalTime().ToString("yyyyMMddTHHmmss.ffffZ")}";
        }

        return base._Wo9D6XDf3P2ISebiqIAvkINo2SkA();
    }

    protected override RtspRequest CreateStream(ArchiveStreamSettings sdpLinks)
    {
        if (ArchiveSubParams.Forward == false)
        {
            return new ArchivePlaybackRequest(sdpLinks, _Cmh1cfAicGHeXZmFRQVknEB8t6jA, GetCorrectedStartDate(_nyhE8feFo0nvOAsraoIGmEtVSfi), _nyhE8feFo0nvOAsraoIGmEtVSfi.ToLocalTime(),
                _SqwpRywTvZBCOrr1ehjbj9ONh8G, null, null);
        }

        return base.CreateStream(sdpLinks);
    }

    protected override void ProcessVideoFrame(RawVideoFrame rawFrame)
    {
        if (ArchiveSubParams.Forward == false)
        {
            //если создался очередной I-кадр, который можно начать воспроизводить
            if (rawFrame is RawH264IFrame)
            {
                // The frame time is the playback point plus the offset accumulated so far.
                _uZa1Jh61jdw1bDaJmQRxr9UD0cG = _nyhE8feFo0nvOAsraoIGmEtVSfi.AddMilliseconds(_AIvzRU5CvIXAL1ls4KiEVW26rvo);
                ArchiveFragment fRagmentAfter = _3RERqrR1wrCIEzx7p3794mAaOfg(_S28CyWdbxWA4BXzjiHYRosapOf3A);
                ArchiveFragment fRagmentBefore = _3RERqrR1wrCIEzx7p3794mAaOfg(_S28CyWdbxWA4BXzjiHYRosapOf3A - 1);

                // Steps to the previous fragment once playback is about to reach the start of the
                // current one.
                if (fRagmentAfter.StartTime != fRagmentBefore.StartTime &&
                    (_uZa1Jh61jdw1bDaJmQRxr9UD0cG.Add(_PB3gD8mLrMPhfRBCapIuK9HE2uD) < fRagmentAfter.StartTime))
                {
                    // Where the fragments are not adjacent, the session is called and playback
                    // jumps to the end of the earlier fragment, skipping the gap.
                    if ((fRagmentAfter.StartTime != fRagmentBefore.EndTime))
                    {
                        ((RtspSession)_yUDAL7fDd8LURYOVfbybnIDZM7JA)._rvg74lcpeNknIyLLP7MPCpef1Qj();
                        _nyhE8feFo0nvOAsraoIGmEtVSfi = fRagmentBefore.EndTime;
                    }

                    _S28CyWdbxWA4BXzjiHYRosapOf3A--;
                }

                rawFrame.TimeStamp = _uZa1Jh61jdw1bDaJmQRxr9UD0cG;
                // In reverse mode only I-frames are passed on; all other frames are dropped.
                base._drJpNOPQyE5ztEsb6vXd5z9w8MQ(rawFrame);
            }

            return;
        }

        base.ProcessVideoFrame(rawFrame);
    }

    protected override TimeSpan GetPollInterval()
    {
        if (ArchiveSubParams.Forward == false)
        {
            // Reverse playback polls every 10 seconds.
            return new TimeSpan(0, 0, 0, 10);
        }

        return base.GetPollInterval();
    }


    // в этом методе мы корректируем дату начала интервала
    // Почему-то камера отдает на 1 день меньше
    private static DateTime GetCorrectedStartDate(DateTime b)
    {
        int year = b.Year;
        int month = b.Month;
        int day = b.Day;

        // Keeps only the date and subtracts a day. Example: 15 March 10:30 becomes 14 March 00:00.
        DateTime requiredTime = new DateTime(year, month, day).AddDays(-1);

        return requiredTime;
    }
}
