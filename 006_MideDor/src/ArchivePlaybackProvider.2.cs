/*
 * Plays back recorded video from a networked recorder's archive and answers questions about which
 * minutes that archive holds. TryConnect builds a playback request path from the requested start
 * time, speed and direction, then hands off to the base stream. If that first attempt fails, it
 * asks the recorder for its earliest and latest recorded minute, moves the start time into that
 * span and tries once more. The archive queries walk a year, month, day, hour and minute hierarchy
 * with one HTTP request per level, each reply parsed by a GetArchive* helper, and one set of
 * request, response and stream references is threaded through every call. Each search stops after
 * about 90 seconds, and errors caught there are logged and turn into a null result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.NetworkStreaming;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.Storage.Archive;
using System.Net;
using System.Threading;
using Gardalor.ClientIPDevice;

/// <summary>
/// Extends CameraStreamBase with archive playback: it picks the playback command before each
/// connect attempt, ends frame processing with an end-of-archive exception, and exposes queries
/// over the recorder's search listing.
/// </summary>
public class ArchivePlaybackProvider : CameraStreamBase
{
    /// <summary>
    /// Set only by BuildPlaybackCommand, when the sub-stream parameters carry no direction;
    /// ApplyTimestamp reads it after every frame.
    /// </summary>
    protected bool ForwardUnspecified;
    /// <summary>
    /// The same sub-stream parameters that go to the base constructor; BuildPlaybackCommand reads
    /// StartTime, Speed and Forward from it.
    /// </summary>
    protected ArchiveSubStreamParameters archiveSubParams;

    public ArchivePlaybackProvider(ConnectionParameters conParams, ArchiveSubStreamParameters subParams) 
        : base(conParams, subParams)
    {
        archiveSubParams = subParams;
    }

    /// <summary>
    /// Builds the playback path from start time, speed and direction and stores it in the inherited
    /// command field. With b false it uses StartTime as given. With b true it first queries the
    /// recorder for its latest and earliest recorded minute and moves the start into that span,
    /// which costs several HTTP requests per bound.
    /// </summary>
    protected virtual void BuildPlaybackCommand(bool b)
    {
        // fps is the value sent as Speed; it stays 1 when Forward is null or when Speed is 5 or
        // less.
        int fps = 1;
        DateTime startTime = archiveSubParams.StartTime;
        if (archiveSubParams.Forward.HasValue)
        {
            // Speed maps to a step: above 5 and below 10 gives 2, from 10 to below 15 gives 4, and
            // 15 and above gives 8. For example, Speed 12 traces to fps 4, or to -4 when playing
            // backwards.
            if (archiveSubParams.Speed > 5.0)
            {
                if (archiveSubParams.Speed < 10.0)
                {
                    fps = 2;
                }
                else if (archiveSubParams.Speed < 15.0)
                {
                    fps = 4;
                }
                else
                {
                    fps = 8;
                }
            }
            // Forward false flips the sign, so backward playback sends a negative Speed value.
            if (archiveSubParams.Forward.HasValue && archiveSubParams.Forward.Value == false)
            {
                fps = - fps;
            }
        }
        else 
        {
            // With no direction the speed stays 1, and this flag makes ApplyTimestamp request a
            // stop once frames arrive.
            ForwardUnspecified = true;
        }
        // The bound lookups run only on the retry path from TryConnect.
        if (b)
        {
            // These start null and are passed by reference into both bound lookups, so after them
            // the variables hold whatever the last query left; only the response is closed below.
            HttpWebRequest getRequest = null;
            HttpWebResponse getResponse = null;
            System.IO.Stream responseStream = null;
            // The latest recorded minute is checked first, and a start after it is pulled back to
            // that minute. A null result, from an empty archive or a failed search, skips this
            // clamp and falls through to the minimum check.
            DateTime? absMaxTime = GetMaxFragmentsTime(conParams, null, null, ref getRequest, ref getResponse, ref responseStream);
            if (absMaxTime.HasValue && startTime > absMaxTime)
            {
                startTime = absMaxTime.Value;
            }
            else
            {
                // Reached only when the start is not after the latest minute, so at most one of
                // the two clamps applies.
                DateTime? absMinTime = GetMinFragmentsTime(conParams, null, null, ref getRequest, ref getResponse, ref responseStream);
                if (absMinTime.HasValue && startTime < absMinTime)
                {
                    startTime = absMinTime.Value;
                }
                else if (!absMinTime.HasValue)
                {
                    startTime = new DateTime(2000, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
                }

            }
            // Errors while closing are logged and ignored, so the command is still built.
            try
            {
                if (getResponse != null)
                {
                    getResponse.Close();
                }
            }
            catch (Exception ex)
            {
                Logger._cVWWdxREhQQb16XcrtIdukGadED(ex, "fdsidfifdkfdk");
            }

        }
        // The time is sent as local time in 14 digits plus a literal 000, 17 digits in all,
        // followed by the Speed value and a trailing ampersand; for fps -4 the tail reads
        // Speed=-4&.
        _KnknVIgPfxn9ITTd8YQB7yy6n1C =
            string.Format("/playback.cgi?Time={0}000&Speed={1}&", startTime.ToLocalTime().ToString("yyyyMMddHHmmss"), fps);
    }

    /// <summary>
    /// Sets Host and Port from the configured address, then connects with the unclamped start time.
    /// Only if that fails does it rebuild the command with archive bounds and try a second and last
    /// time.
    /// </summary>
    protected override bool TryConnect()
    {
        // Host comes from conParams.Address through the same helper as Port; here the whole
        // address is the third argument.
        Host =
            NetworkAddressHelper._CgtwW64BXJcQyEJAqDf49HaeiSM(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        // For the port the third argument is "7000"; int.Parse throws if the text it gets back is
        // not a number.
        Port =
            int.Parse(NetworkAddressHelper._CgtwW64BXJcQyEJAqDf49HaeiSM(conParams.Address, Basic.Utils.Network.AddressPart.Port, "7000"));
        // The command must be built before base.TryConnect, so that the inherited command field
        // holds this attempt's path when the base runs.
        BuildPlaybackCommand(false);
        bool b = base.TryConnect();
        if (!b)
        {
            // The retry differs from the first attempt only in the start time, which is now
            // clamped to the recorded span.
            BuildPlaybackCommand(true);
            b = base.TryConnect();
        }
        // Returns the result of whichever attempt ran last.
        return b;
    }

    /// <summary>
    /// Once the base frame loop returns normally, the stream is treated as having run out of
    /// archive; the exception, whose message says there are no fragments to play, is raised every
    /// time the base method finishes without throwing.
    /// </summary>
    protected override void ProcessFrames()
    {
        base.ProcessFrames();
        throw new Basic.Exceptions.EndOfArchiveException("Нет фрагментов для воспроизведения");
    }

    /// <summary>
    /// Finds the earliest recorded minute for this connection's channel and returns it as UTC, or
    /// null when nothing is found, a request errors or the search runs past 90 seconds. It walks
    /// years, months, days, hours and minutes in the order the recorder lists them and returns at
    /// the first minute of the first hour that has any, so a month with no matching days just moves
    /// on to the next month.
    /// </summary>
    public DateTime? GetMinFragmentsTime(ConnectionParameters conParams,
        DateTime? absMinTime, DateTime? absMaxTime,
        ref HttpWebRequest getRequest, ref HttpWebResponse getResponse, ref System.IO.Stream responseStream)
    {
        try
        {

            // On a multi-channel server ChannelNum is lowered by one and floored at 0, and the
            // parsers then match Channel tags equal to chNum + 1. For example, ChannelNum 3
            // matches tag 3 on a multi-channel server and tag 4 otherwise, while ChannelNum 0
            // matches tag 1 either way.
            int chNum = conParams.ChannelNum;
            if (conParams.IsMultiChannelServer)
            {
                chNum--;
                if (chNum < 0)
                    chNum = 0;
            }

            // This starts the 90-second budget. The elapsed check runs before each request after
            // the years request, and the exception it throws lands in the catch below.
            int startWorkTime = Environment.TickCount;
            // The years keep the order of the reply; nothing here sorts them.
            List<int> years = GetArchiveYears(conParams, ref getRequest, ref getResponse, ref responseStream);
            int needYear = -1;
            if (years != null && years.Count > 0)
            {
                for (int middleYear = 0; middleYear < years.Count; middleYear++)
                {
                    needYear = years[middleYear];
                    if (needYear > 0)
                    {
                        // Whole years before absMinTime's local year are skipped. The finer checks
                        // below apply only within the same year, month and day, so with a bound at
                        // local hour 14 only hours 14 and later are tried that day. Minutes are
                        // not compared, so the result can fall before the bound within the same
                        // hour.
                        if (absMinTime != null && needYear < absMinTime.Value.ToLocalTime().Year)
                        {
                            continue;
                        }
                        if (Environment.TickCount - startWorkTime > 90000)
                        {
                            throw new Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                        }
                        List<int> months = GetArchiveMonths(conParams, needYear, ref getRequest, ref getResponse, ref responseStream);
                        if (months != null && months.Count > 0)
                        {
                            int needMonth;
                            for (int middleMonth = 0; middleMonth < months.Count; middleMonth++)
                            {
                                if (true)
                                {
                                    needMonth = months[middleMonth];
                                    if (absMinTime != null && needYear == absMinTime.Value.ToLocalTime().Year
                                        && needMonth < absMinTime.Value.ToLocalTime().Month)
                                    {
                                        continue;
                                    }
                                    if (Environment.TickCount - startWorkTime > 90000)
                                    {
                                        throw new Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                                    }
                                    // Days and the levels below are filtered to the channel, while
                                    // years and months are requested without one.
                                    List<int> days = GetArchiveDays(conParams, needYear, needMonth, chNum,
                                        ref getRequest, ref getResponse, ref responseStream);
                                    if (days != null && days.Count > 0)
                                    {
                                        int needDay;
                                        for (int middleDay = 0; middleDay < days.Count; middleDay++)
                                        {
                                            if (true)
                                            {
                                                needDay = days[middleDay];
                                                if (absMinTime != null && needYear == absMinTime.Value.ToLocalTime().Year
                                                    && needMonth == absMinTime.Value.ToLocalTime().Month
                                                    && needDay < absMinTime.Value.ToLocalTime().Day)
                                                {
                                                    continue;
                                                }
                                                if (Environment.TickCount - startWorkTime > 90000)
                                                {
                                                    throw new Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                                                }
                                                List<int> hours = GetArchiveHours(conParams, needYear, needMonth, needDay, chNum,
                                                    ref getRequest, ref getResponse, ref responseStream);
                                                if (hours != null && hours.Count > 0)
                                                {
                                                    int needHour;
                                                    for (int middleHour = 0; middleHour < hours.Count; middleHour++)
                                                    {
                                                        if (true)
                                                        {
                                                            needHour = hours[middleHour];
                                                            if (absMinTime != null && needYear == absMinTime.Value.ToLocalTime().Year
                                                                && needMonth == absMinTime.Value.ToLocalTime().Month
                                                                && needDay == absMinTime.Value.ToLocalTime().Day
                                                                && needHour < absMinTime.Value.ToLocalTime().Hour)
                                                            {
                                                                continue;
                                                            }
                                                            if (Environment.TickCount - startWorkTime > 90000)
                                                            {
                                                                throw new Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                                                            }
                                                            List<int> mins = GetArchiveMinutes(conParams, needYear, needMonth, needDay, needHour, chNum,
                                                                ref getRequest, ref getResponse, ref responseStream);
                                                            if (mins != null && mins.Count > 0)
                                                            {
                                                                int needMin = -1;
                                                                for (int middleMin = 0; middleMin < mins.Count; middleMin++)
                                                                {
                                                                    if (true)
                                                                    {
                                                                        needMin = mins[middleMin];
                                                                        // The first listed minute of the hour is taken as a
                                                                        // local time with zero seconds and converted to UTC;
                                                                        // the inner loop never gets past its first element.
                                                                        DateTime dt = new DateTime(needYear, needMonth, needDay, needHour, needMin, 0, DateTimeKind.Local);
                                                                        return dt.ToUniversalTime();
                                                                    }
                                                                }

                                                            }

                                                        }

                                                    }
                                                }

                                            }

                                        }
                                    }

                                }

                            }
                        }
                    }

                }
            }
        }
        catch (ThreadAbortException exc)
        {
            Logger._VtswobqXQCXTwXFCmRtcgAtHVCh(exc.Message + " get min fragments pinetron");
        }
        catch (Exception exc)
        {
            Logger._VtswobqXQCXTwXFCmRtcgAtHVCh(exc.Message + " get min fragments pinetron");
        }
        return null;
    }


    /// <summary>
    /// Mirrors GetMinFragmentsTime for the latest recorded minute. Each level's list is reversed
    /// before walking, so with ascending listings it tries the newest year first. It returns the
    /// start of the newest listed minute converted to UTC, so footage within that last minute lies
    /// after the returned time. absMaxTime skips entries after its local year, month, day and hour,
    /// in the same way absMinTime works in the other method.
    /// </summary>
    public static DateTime? GetMaxFragmentsTime(ConnectionParameters conParams,
        DateTime? absMinTime, DateTime? absMaxTime,
        ref HttpWebRequest getRequest, ref HttpWebResponse getResponse, ref System.IO.Stream responseStream)
    {
        try
        {

            int chNum = conParams.ChannelNum;
            if (conParams.IsMultiChannelServer)
            {
                chNum--;
                if (chNum < 0)
                    chNum = 0;
            }

            int startWorkTime = Environment.TickCount;
            List<int> years = GetArchiveYears(conParams, ref getRequest, ref getResponse, ref responseStream);
            if (years != null && years.Count > 0)
            {
                // Reverse changes the list in place, but each list is newly built by its helper,
                // so no other caller sees the change.
                years.Reverse();
                for (int middleYear = 0; middleYear < years.Count; middleYear++)
                {
                    int needYear = years[middleYear];
                    if (needYear > 0)
                    {
                        if (absMaxTime != null && needYear > absMaxTime.Value.ToLocalTime().Year)
                        {
                            continue;
                        }
                        if (Environment.TickCount - startWorkTime > 90000)
                        {
                            throw new Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                        }
                        List<int> months = GetArchiveMonths(conParams, needYear, ref getRequest, ref getResponse, ref responseStream);
                        if (months != null && months.Count > 0)
                        {
                            months.Reverse();
                            int needMonth;
                            for (int middleMonth = 0; middleMonth < months.Count; middleMonth++)
                            {
                                if (true)
                                {
                                    needMonth = months[middleMonth];
                                    if (absMaxTime != null && needYear == absMaxTime.Value.ToLocalTime().Year
                                        && needMonth > absMaxTime.Value.ToLocalTime().Month)
                                    {
                                        continue;
                                    }
                                    if (Environment.TickCount - startWorkTime > 90000)
                                    {
                                        throw new Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                                    }
                                    List<int> days = GetArchiveDays(conParams, needYear, needMonth, chNum,
                                        ref getRequest, ref getResponse, ref responseStream);
                                    if (days != null && days.Count > 0)
                                    {
                                        // Reversing at every level keeps the walk newest-first
                                        // down to the minute.
                                        days.Reverse();
                                        int needDay;
                                        for (int middleDay = 0; middleDay < days.Count; middleDay++)
                                        {
                                            if (true)
                                            {
                                                needDay = days[middleDay];
                                                if (absMaxTime != null && needYear == absMaxTime.Value.ToLocalTime().Year
                                                    && needMonth == absMaxTime.Value.ToLocalTime().Month
                                                    && needDay > absMaxTime.Value.ToLocalTime().Day)
                                                {
                                                    continue;
                                                }
                                                if (Environment.TickCount - startWorkTime > 90000)
                                                {
                                                    throw new Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                                                }
                                                List<int> hours = GetArchiveHours(conParams, needYear, needMonth, needDay, chNum,
                                                    ref getRequest, ref getResponse, ref responseStream);
                                                if (hours != null && hours.Count > 0)
                                                {
                                                    hours.Reverse();
                                                    int needHour = -1;
                                                    for (int middleHour = 0; middleHour < hours.Count; middleHour++)
                                                    {
                                                        if (true)
                                                        {
                                                            needHour = hours[middleHour];
                                                            if (absMaxTime != null && needYear == absMaxTime.Value.ToLocalTime().Year
                                                                && needMonth == absMaxTime.Value.ToLocalTime().Month
                                                                && needDay == absMaxTime.Value.ToLocalTime().Day
                                                                && needHour > absMaxTime.Value.ToLocalTime().Hour)
                                                            {
                                                                continue;
                                                            }
                                                            if (Environment.TickCount - startWorkTime > 90000)
                                                            {
                                                                throw new Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                                                            }
                                                            List<int> mins = GetArchiveMinutes(conParams, needYear, needMonth, needDay, needHour, chNum,
                                                                ref getRequest, ref getResponse, ref responseStream);
                                                            if (mins != null && mins.Count > 0)
                                                            {
                                                                mins.Reverse();
                                                                int needMin;
                                                                for (int middleMin = 0; middleMin < mins.Count; middleMin++)
                                                                {
                                                                    if (true)
                                                                    {
                                                                        needMin = mins[middleMin];
                                                                        // The minute start, with seconds set to zero, is
                                                                        // converted from local time to UTC.
                                                                        DateTime dt = new DateTime(needYear, needMonth, needDay, needHour, needMin, 0, DateTimeKind.Local);
                                                                        return dt.ToUniversalTime();
                                                                    }
                                                                }

                                                            }

                                                        }

                                                    }
                                                }

                                            }

                                        }
                                    }

                                }

                            }
                        }
                    }

                }
            }
        }
        catch (ThreadAbortException exc)
        {
            Logger._VtswobqXQCXTwXFCmRtcgAtHVCh(exc.Message + " get max fragments pinetron");
        }
        catch (Exception exc)
        {
            Logger._VtswobqXQCXTwXFCmRtcgAtHVCh(exc.Message + " get max fragments pinetron");
        }
        return null;
    }

    /// <summary>
    /// Lists every recorded minute for the channel between startTime and endTime as one-minute
    /// fragments with UTC bounds. Both bounds are converted to local time and compared field by
    /// field at each level, so seconds are ignored. For example, a start of 10:58:40 and an end of
    /// 11:01:05 on the same day select minutes 10:58 through 11:01, and the last fragment ends at
    /// 11:02. It returns an empty list when nothing matches, and null when a request fails or 90
    /// seconds pass, dropping any fragments already collected.
    /// </summary>
    public static List<ArchiveFragment> GetArchiveFragments(ConnectionParameters conParams, DateTime startTime, DateTime endTime)
    {
        int chNum = conParams.ChannelNum;
        if (conParams.IsMultiChannelServer)
        {
            chNum--;
            if (chNum < 0)
                chNum = 0;
        }

        int startWorkTime = Environment.TickCount;

        List<ArchiveFragment> archFrags = new List<ArchiveFragment>();
        // Declared outside the try so the general catch can close the last response.
        HttpWebResponse getResponse = null;
        try
        {
            NetworkCredential credentials = new NetworkCredential(conParams.Login, conParams.Password);
            HttpWebRequest getRequest = null;
            System.IO.Stream responseStream = null;
            // All comparisons below use these local values, and the fragments built from the
            // matching fields are Local-kind times converted back to UTC.
            startTime = startTime.ToLocalTime();
            endTime = endTime.ToLocalTime();
            List<int> years = GetArchiveYears(conParams, ref getRequest, ref getResponse, ref responseStream);
            int needYear = -1;
            if (years != null && years.Count > 0)
            {
                for (int middleYear = 0; middleYear < years.Count; middleYear++)
                {
                    needYear = -1;
                    // The listed year is kept only if it falls between startTime.Year and
                    // endTime.Year. An endTime in an earlier year than startTime leaves every year
                    // out and yields an empty list.
                    for (int resY = startTime.Year; resY <= endTime.Year; resY++)
                    {
                        if (years[middleYear] == resY)
                        {
                            needYear = years[middleYear];
                            break;
                        }
                    }
                    if (needYear > 0)
                    {
                        if (Environment.TickCount - startWorkTime > 90000)
                        {
                            throw new Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                        }
                        List<int> months = GetArchiveMonths(conParams, needYear, ref getRequest, ref getResponse, ref responseStream);
                        if (months != null && months.Count > 0)
                        {
                            int needMonth = -1;
                            for (int middleMonth = 0; middleMonth < months.Count; middleMonth++)
                            {
                                // A month is dropped only when it lies before the start month in
                                // the start year or after the end month in the end year; months of
                                // years strictly between the bounds are all kept. The same
                                // two-sided test repeats for days, hours and minutes, each
                                // applying only when all coarser fields equal the bound's.
                                bool working = true;
                                if (needYear == startTime.Year && months[middleMonth] < startTime.Month)
                                {
                                    working = false;
                                }
                                if (needYear == endTime.Year && months[middleMonth] > endTime.Month)
                                {
                                    working = false;
                                }
                                if (working)
                                {
                                    needMonth = months[middleMonth];
                                    if (Environment.TickCount - startWorkTime > 90000)
                                    {
                                        throw new Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                                    }
                                    List<int> days = GetArchiveDays(conParams, needYear, needMonth, chNum,
                                        ref getRequest, ref getResponse, ref responseStream);
                                    if (days != null && days.Count > 0)
                                    {
                                        int needDay = -1;
                                        for (int middleDay = 0; middleDay < days.Count; middleDay++)
                                        {
                                            working = true;
                                            if (needYear == startTime.Year && needMonth == startTime.Month && days[middleDay] < startTime.Day)
                                            {
                                                working = false;
                                            }
                                            if (needYear == endTime.Year && needMonth == endTime.Month && days[middleDay] > endTime.Day)
                                            {
                                                working = false;
                                            }
                                            if (working)
                                            {
                                                needDay = days[middleDay];
                                                if (Environment.TickCount - startWorkTime > 90000)
                                                {
                                                    throw new Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                                                }
                                                List<int> hours = GetArchiveHours(conParams, needYear, needMonth, needDay, chNum,
                                                    ref getRequest, ref getResponse, ref responseStream);
                                                if (hours != null && hours.Count > 0)
                                                {
                                                    int needHour = -1;
                                                    for (int middleHour = 0; middleHour < hours.Count; middleHour++)
                                                    {
                                                        working = true;
                                                        if (needYear == startTime.Year && needMonth == startTime.Month && needDay == startTime.Day
                                                            && hours[middleHour] < startTime.Hour)
                                                        {
                                                            working = false;
                                                        }
                                                        if (needYear == endTime.Year && needMonth == endTime.Month && needDay == endTime.Day
                                                            && hours[middleHour] > endTime.Hour)
                                                        {
                                                            working = false;
                                                        }
                                                        if (working)
                                                        {
                                                            needHour = hours[middleHour];
                                                            if (Environment.TickCount - startWorkTime > 90000)
                                                            {
                                                                throw new Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                                                            }
                                                            List<int> mins = GetArchiveMinutes(conParams, needYear, needMonth, needDay, needHour, chNum,
                                                                ref getRequest, ref getResponse, ref responseStream);
                                                            if (mins != null && mins.Count > 0)
                                                            {
                                                                int needMin = -1;
                                                                for (int middleMin = 0; middleMin < mins.Count; middleMin++)
                                                                {

                                                                    working = true;
                                                                    // For example, in the start hour 10:58 minutes 0 to
                                                                    // 57 are dropped here, and in the end hour 11:01
                                                                    // minutes from 2 up are dropped by the next test.
                                                                    if (needYear == startTime.Year && needMonth == startTime.Month && needDay == startTime.Day
                                                                        && needHour == startTime.Hour && mins[middleMin] < startTime.Minute)
                                                                    {
                                                                        working = false;
                                                                    }
                                                                    if (needYear == endTime.Year && needMonth == endTime.Month && needDay == endTime.Day
                                                                        && needHour == endTime.Hour && mins[middleMin] > endTime.Minute)
                                                                    {
                                                                        working = false;
                                                                    }

                                                                    if (working)
                                                                    {
                                                                        needMin = mins[middleMin];
                                                                        // Each fragment covers exactly one minute: start and
                                                                        // end are built from the same local fields, the end
                                                                        // one minute later, and both are converted to UTC.
                                                                        archFrags.Add(new ArchiveFragment(
                                                                            new DateTime(needYear, needMonth, needDay, needHour, needMin,
                                                                            0, DateTimeKind.Local).ToUniversalTime(),
                                                                            new DateTime(needYear, needMonth, needDay, needHour, needMin,
                                                                            0, DateTimeKind.Local).AddMinutes(1).ToUniversalTime()));
                                                                    }
                                                                }

                                                            }

                                                        }

                                                    }
                                                }

                                            }

                                        }
                                    }

                                }

                            }
                        }
                    }

                }
            }
            // The last response is closed here on normal completion. The general error handler
            // below closes it on that path.
            if (getResponse != null)
            {
                getResponse.Close();
            }
        }
        catch (ThreadAbortException exc)
        {
            Logger._VtswobqXQCXTwXFCmRtcgAtHVCh(exc.Message + " get fragments pinetron");
            return null;
        }
        catch (Exception exc)
        {
            // Any failure, including the 90-second limit, returns null instead of the partial
            // list.
            Logger._VtswobqXQCXTwXFCmRtcgAtHVCh(exc.Message + " get fragments pinetron");
            if (getResponse != null)
            {
                getResponse.Close();
            }
            return null;
        }
        return archFrags;
    }

    /// <summary>
    /// Asks the recorder for its recorded years with a bare /search.cgi request. The reply is read
    /// as lines: the first and last lines are skipped, and every inner line that parses as a
    /// positive integer is kept, in reply order. A null reply, fewer than three lines or no numeric
    /// lines give an empty list, never null.
    /// </summary>
    protected static List<int> GetArchiveYears(ConnectionParameters conParams,
        ref HttpWebRequest getRequest, ref HttpWebResponse getResponse, ref System.IO.Stream responseStream)
    {
        List<int> years = new List<int>();
        NetworkCredential credentials = new NetworkCredential(conParams.Login, conParams.Password);
        string cmd = "/search.cgi";
        string url = string.Format("http://{0}{1}", conParams.Address, cmd);
        // The ref arguments pass the caller's request, response and stream variables through, so
        // whatever the helper stores in them is visible to the caller afterwards.
        string[] lines = HttpHelper3._9skxqksGnJhkQ1fBZqKPk5nZrKf(credentials, url, ref getRequest, ref getResponse, ref responseStream);
        if (lines != null && lines.Length > 2) //Для "<xml>" и "</xml>"
        {
            for (int middle = 1; middle < lines.Length - 1; middle++)
            {
                int hfhfd = -1;
                if (int.TryParse(lines[middle], out hfhfd) && hfhfd > 0)
                {
                    years.Add(hfhfd);
                }
            }
        }

        return years;
    }

    /// <summary>
    /// Reads the months of one year. Lines from index 3 up to Length - 3 are read, skipping three
    /// leading and two trailing lines, and only values 1 to 12 are kept. Because of these skips at
    /// least six lines are needed for any month to be read; with six lines only index 3 is
    /// examined.
    /// </summary>
    protected static List<int> GetArchiveMonths(ConnectionParameters conParams, int year,
        ref HttpWebRequest getRequest, ref HttpWebResponse getResponse, ref System.IO.Stream responseStream)
    {
        List<int> months = new List<int>();
        NetworkCredential credentials = new NetworkCredential(conParams.Login, conParams.Password);
        string cmd = "/search.cgi?year=" + year.ToString();
        string url = string.Format("http://{0}{1}", conParams.Address, cmd);
        string[] lines = HttpHelper3._9skxqksGnJhkQ1fBZqKPk5nZrKf(credentials, url, ref getRequest, ref getResponse, ref responseStream);
        if (lines != null && lines.Length > 4) //Для "<xml>", "<Year equal=\"%d\">" и "</xml>"
        {
            for (int middle = 3; middle < lines.Length - 2; middle++)
            {
                int hfhfd = -1;
                if (int.TryParse(lines[middle], out hfhfd) && hfhfd > 0 && hfhfd < 13)
                {
                    months.Add(hfhfd);
                }
            }
        }

        return months;
    }

    /// <summary>
    /// Finds the days in one month that hold recordings for the given channel. A small state
    /// machine runs over the reply lines, from index 3 to the second-to-last line. Matching is
    /// case-insensitive because both the line and the tag are upper-cased before comparing.
    /// </summary>
    protected static List<int> GetArchiveDays(ConnectionParameters conParams, int year,
        int month, int chNum, ref HttpWebRequest getRequest, ref HttpWebResponse getResponse, ref System.IO.Stream responseStream)
    {
        List<int> days = new List<int>();
        NetworkCredential credentials = new NetworkCredential(conParams.Login, conParams.Password);
        string cmd = "/search.cgi?year=" + year.ToString() + "&month=" + month.ToString();
        string url = string.Format("http://{0}{1}", conParams.Address, cmd);
        string[] lines = HttpHelper3._9skxqksGnJhkQ1fBZqKPk5nZrKf(credentials, url, ref getRequest, ref getResponse, ref responseStream);
        if (lines != null && lines.Length > 3) //Для "<xml>", "<Year equal=\"545\">" и "</xml>"
        {
            int readDay = -1;
            for (int middle = 3; middle < lines.Length - 1; middle++)
            {
                // A "<Day" line sets the current day from the text between that tag and the line's
                // last '>'. For example, "<Day 12>" gives 12, since int.TryParse accepts
                // surrounding spaces. Text that does not parse, or a value outside 1 to 31, leaves
                // the day cleared.
                if (lines[middle].ToUpperInvariant().Contains("<Day".ToUpperInvariant()))
                {
                    readDay = -1;
                    int firstTagInd = lines[middle].ToUpperInvariant().IndexOf("<Day".ToUpperInvariant());
                    if (firstTagInd >= 0)
                    {
                        int lastTagInd = lines[middle].ToUpperInvariant().LastIndexOf(">".ToUpperInvariant());
                        if (lastTagInd > firstTagInd + "<Day".ToUpperInvariant().Length)
                        {
                            int dbgb = -1;
                            if (int.TryParse(lines[middle].ToUpperInvariant().Substring(firstTagInd + "<Day".ToUpperInvariant().Length,
                                lastTagInd - (firstTagInd + "<Day".ToUpperInvariant().Length)), out dbgb) &&
                                dbgb > 0 && dbgb < 32)
                            {
                                readDay = dbgb;
                            }
                        }
                    }
                }
                else if (lines[middle].ToUpperInvariant().Contains("</Day".ToUpperInvariant()))
                {
                    readDay = -1;
                }
                else if (readDay > 0 && lines[middle].ToUpperInvariant().Contains("<Channel".ToUpperInvariant()))
                {
                    int firstTagInd = lines[middle].ToUpperInvariant().IndexOf("<Channel".ToUpperInvariant());
                    if (firstTagInd >= 0)
                    {
                        int lastTagInd = lines[middle].ToUpperInvariant().LastIndexOf(">".ToUpperInvariant());
                        if (lastTagInd > firstTagInd + "<Channel".ToUpperInvariant().Length)
                        {
                            int dbgb = -1;
                            if (int.TryParse(lines[middle].ToUpperInvariant().Substring(firstTagInd + "<Channel".ToUpperInvariant().Length,
                                lastTagInd - (firstTagInd + "<Channel".ToUpperInvariant().Length)), out dbgb) &&
                                dbgb == (chNum + 1))
                            {
                                // A day is added once for each matching Channel line, so two
                                // matching lines under one Day tag add it twice.
                                days.Add(readDay);
                            }
                        }
                    }
                }
            }
        }

        return days;
    }

    /// <summary>
    /// Reads hours with the same scheme as the day parser: "&lt;Hour" tags, scanning from index 4,
    /// with hours 0 to 23 accepted.
    /// </summary>
    protected static List<int> GetArchiveHours(ConnectionParameters conParams, int year,
        int month, int day, int chNum, ref HttpWebRequest getRequest, ref HttpWebResponse getResponse, ref System.IO.Stream responseStream)
    {
        List<int> hours = new List<int>();
        NetworkCredential credentials = new NetworkCredential(conParams.Login, conParams.Password);
        string cmd = "/search.cgi?year=" + year.ToString() + "&month=" + month.ToString() +
            "&day=" + day.ToString();
        string url = string.Format("http://{0}{1}", conParams.Address, cmd);
        string[] lines = HttpHelper3._9skxqksGnJhkQ1fBZqKPk5nZrKf(credentials, url, ref getRequest, ref getResponse, ref responseStream);
        if (lines != null && lines.Length > 5) //Для "<xml>", "<Year equal=\"545\">", "<Month equal=\"141\">" и "</xml>"
        {
            int readHour = -1;
            for (int middle = 4; middle < lines.Length - 1; middle++)
            {
                if (lines[middle].ToUpperInvariant().Contains("<Hour".ToUpperInvariant()))
                {
                    readHour = -1;
                    int firstTagInd = lines[middle].ToUpperInvariant().IndexOf("<Hour".ToUpperInvariant());
                    if (firstTagInd >= 0)
                    {
                        int lastTagInd = lines[middle].ToUpperInvariant().LastIndexOf(">".ToUpperInvariant());
                        if (lastTagInd > firstTagInd + "<Hour".ToUpperInvariant().Length)
                        {
                            int dbgb = -1;
                            if (int.TryParse(lines[middle].ToUpperInvariant().Substring(firstTagInd + "<Hour".ToUpperInvariant().Length,
                                lastTagInd - (firstTagInd + "<Hour".ToUpperInvariant().Length)), out dbgb) &&
                                dbgb >= 0 && dbgb < 24)
                            {
                                readHour = dbgb;
                            }
                        }
                    }
                }
                else if (lines[middle].ToUpperInvariant().Contains("</Hour".ToUpperInvariant()))
                {
                    readHour = -1;
                }
                else if (readHour >= 0 && lines[middle].ToUpperInvariant().Contains("<Channel".ToUpperInvariant()))
                {
                    int firstTagInd = lines[middle].ToUpperInvariant().IndexOf("<Channel".ToUpperInvariant());
                    if (firstTagInd >= 0)
                    {
                        int lastTagInd = lines[middle].ToUpperInvariant().LastIndexOf(">".ToUpperInvariant());
                        if (lastTagInd > firstTagInd + "<Channel".ToUpperInvariant().Length)
                        {
                            int dbgb = -1;
                            if (int.TryParse(lines[middle].ToUpperInvariant().Substring(firstTagInd + "<Channel".ToUpperInvariant().Length,
                                lastTagInd - (firstTagInd + "<Channel".ToUpperInvariant().Length)), out dbgb) &&
                                dbgb == (chNum + 1))
                            {
                                hours.Add(readHour);
                            }
                        }
                    }
                }
            }
        }

        return hours;
    }

    /// <summary>
    /// Reads minutes. A line containing "Time:" sets the current minute from the text between
    /// "Time:" and the line's last colon. For example, "Time:05:30" gives 5, while "Time:05" has no
    /// later colon and leaves the minute unset. Values 0 to 59 are kept.
    /// </summary>
    protected static List<int> GetArchiveMinutes(ConnectionParameters conParams, int year,
        int month, int day, int hour, int chNum, ref HttpWebRequest getRequest, ref HttpWebResponse getResponse, ref System.IO.Stream responseStream)
    {
        List<int> minutes = new List<int>();
        NetworkCredential credentials = new NetworkCredential(conParams.Login, conParams.Password);
        string cmd = "/search.cgi?year=" + year.ToString() + "&month=" + month.ToString() +
            "&day=" + day.ToString() + "&hour=" + hour.ToString();
        string url = string.Format("http://{0}{1}", conParams.Address, cmd);
        string[] lines = HttpHelper3._9skxqksGnJhkQ1fBZqKPk5nZrKf(credentials, url, ref getRequest, ref getResponse, ref responseStream);
        if (lines != null && lines.Length > 5) //Для "<xml>", "<Year equal=\"545\">", "<Month equal=\"141\">", "<Day equal=\"141\">" и "</xml>"
        {
            int readMinute = -1;
            for (int middle = 4; middle < lines.Length - 1; middle++)
            {
                if (lines[middle].ToUpperInvariant().Contains("Time:".ToUpperInvariant()))
                {
                    readMinute = -1;
                    int firstTagInd = lines[middle].ToUpperInvariant().IndexOf("Time:".ToUpperInvariant());
                    if (firstTagInd >= 0)
                    {
                        int lastTagInd = lines[middle].ToUpperInvariant().LastIndexOf(":".ToUpperInvariant());
                        if (lastTagInd > firstTagInd + "Time:".ToUpperInvariant().Length)
                        {
                            int dbgb = -1;
                            if (int.TryParse(lines[middle].ToUpperInvariant().Substring(firstTagInd + "Time:".ToUpperInvariant().Length,
                                lastTagInd - (firstTagInd + "Time:".ToUpperInvariant().Length)), out dbgb) &&
                                dbgb >= 0 && dbgb < 60)
                            {
                                readMinute = dbgb;
                            }
                        }
                    }
                }
                else if (readMinute >= 0 && lines[middle].ToUpperInvariant().Contains("<Channel".ToUpperInvariant()))
                {
                    int firstTagInd = lines[middle].ToUpperInvariant().IndexOf("<Channel".ToUpperInvariant());
                    if (firstTagInd >= 0)
                    {
                        int lastTagInd = lines[middle].ToUpperInvariant().LastIndexOf(">".ToUpperInvariant());
                        if (lastTagInd > firstTagInd + "<Channel".ToUpperInvariant().Length)
                        {
                            int dbgb = -1;
                            if (int.TryParse(lines[middle].ToUpperInvariant().Substring(firstTagInd + "<Channel".ToUpperInvariant().Length,
                                lastTagInd - (firstTagInd + "<Channel".ToUpperInvariant().Length)), out dbgb) &&
                                dbgb == (chNum + 1))
                            {
                                minutes.Add(readMinute);
                            }
                        }
                    }
                }
            }
        }

        return minutes;
    }

    /// <summary>
    /// Passes the frame to the base method first. Then, when no direction was given, it calls
    /// MarkStopRequested, and it does so after every frame that comes through here.
    /// </summary>
    protected override void ApplyTimestamp(RawVideoFrame b)
    {
        base._85uLHNyqMPn5N9FXccbjGDPx7kH(b);
        if (ForwardUnspecified)
            MarkStopRequested();
    }
}
