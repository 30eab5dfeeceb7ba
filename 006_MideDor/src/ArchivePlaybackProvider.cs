/*
 * Plays back one channel of a recorder's archive. OpenStream builds a playback.cgi request from
 * the requested start time, speed and direction, then tries the base connection; if that fails, it
 * retries once after moving the start into the recorded range. That move, and GetArchiveFragments,
 * walk the recorder's search.cgi tree by year, month, day, hour and minute, with one HTTP request
 * per level through CameraHttpClient3.GetLines, and the day, hour and minute helpers keep only
 * entries for the channel. Times are compared as local calendar parts and returned in universal
 * time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Gardalor.RealTimeFrameProviding;
using System.Net;
using Basic.Exceptions;
using Basic.Utils.Network;
using System.Threading;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Storage.Archive;

/// <summary>
/// Класс источника воспроизведения архива для архивариуса Pinetron.
/// </summary>
public class ArchivePlaybackProvider : PinetronVideoSourceBase
{
    /// <summary>
    /// Признак того, что после получения первого кадра поток надо остановить.
    /// </summary>
    protected bool StartFromEnd = false;

    /// <summary>
    /// Параметры запрошенного подпотока архива.
    /// </summary>
    protected ArchiveSubStreamParameters archiveSubParams = null;

    /// <summary>
    /// Конструктор с параметрами.
    /// </summary>
    /// <param name="conParams"></param>
    /// <param name="subParams"></param>
    public ArchivePlaybackProvider(
        ConnectionParameters conParams, ArchiveSubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // Keeps the same parameters object the base receives, typed as ArchiveSubStreamParameters,
        // because BuildPlaybackUrl reads StartTime, Forward and Speed from it on every connection
        // attempt.
        archiveSubParams = subParams;
    }

    /// <summary>
    /// Формирует http-ссылку для подключения.
    /// </summary>
    protected virtual void BuildPlaybackUrl(bool locateFormBuffBorder)
    {
        // Speed maps to a rate in steps: up to and including 5.0 gives 1, above 5.0 and below 10.0
        // gives 2, from 10.0 up to below 15.0 gives 4, and 15.0 or more gives 8. For example,
        // Speed 12.0 passes the first test, fails the second, passes the third, and gives 4.
        int speedRate = 1;

        // The start defaults to the requested time and is replaced only by the clamping block
        // below. DateTime comparison there uses raw ticks and ignores Kind. The search results are
        // universal times, so the clamp lines up only when StartTime is also in universal time.
        DateTime absoluteMinTime = archiveSubParams.StartTime;
        // Forward is a nullable flag. With a direction, the rate comes from Speed and carries the
        // direction's sign. Without one, the rate stays 1 and playback stops after the first
        // decoded frame.
        if (archiveSubParams.Forward != null)
        {
            if (archiveSubParams.Speed > 5.0)
            {
                // Only speeds above 5.0 reach this ladder, so the three branches cover the open
                // ranges (5, 10), [10, 15) and [15, infinity).
                if (archiveSubParams.Speed < 10.0)
                    speedRate = 2;
                else if (archiveSubParams.Speed < 15.0)
                    speedRate = 4;
                else
                    speedRate = 8;
            }

            // A backward request negates the rate, so Forward false with Speed 20.0 sends Speed=-8
            // and Forward true with Speed 3.0 sends Speed=1.
            if (archiveSubParams.Forward == false)
                speedRate = -speedRate;
        }
        else
        {
            // OnFrameDecoded reads this flag and calls RequestStop after the first frame, so a
            // directionless request yields a single frame at the start time. The flag is set here
            // and is not cleared anywhere in this class, so it stays set for later attempts on the
            // same instance.
            StartFromEnd = true;
        }

        //сдвигаем начальное время к ближайшему записанному фрагменту, если это указано в параметрах
        if (locateFormBuffBorder)
        {
            // These request, response and stream holders are passed by reference to both searches,
            // so both share the same slots. Only what is left in getResp after both calls is
            // closed below.
            HttpWebRequest getReq = null;
            HttpWebResponse getResp = null;
            Stream respStream = null;
            // Stays null unless the lower-bound search is reached, which happens only when the
            // start is not later than the last recorded minute.
            DateTime? earliestFragmentTime = null;
            // Runs a full newest-first walk with no bounds, taking one HTTP request per visited
            // level. It returns the latest recorded minute for the channel in universal time, or
            // null when nothing is found, a request fails, or more than 90 seconds pass.
            DateTime? maxLocateTime = GetMaxFragmentsTime(conParams, null, null, ref getReq, ref getResp, ref respStream);
            if (maxLocateTime != null
                && absoluteMinTime > maxLocateTime)
            {
                // Example: if the request asks for 12:30 and the latest recorded minute is 11:58,
                // the start becomes 11:58 and the earliest-fragment search is skipped.
                absoluteMinTime = maxLocateTime.Value;
            }
            else
            {
                //если время раньше начала архива, то смещаемся на минимальное время в архиве
                earliestFragmentTime = GetMinFragmentsTime(conParams, null, null, ref getReq, ref getResp, ref respStream);
                // Reached when the latest time is unknown or the start is not after it. Example:
                // if the request asks for 06:00 and recording begins at 07:15, the start moves
                // forward to 07:15.
                if (earliestFragmentTime != null
                    && absoluteMinTime < earliestFragmentTime)
                    absoluteMinTime = earliestFragmentTime.Value;
                else
                {
                    // When neither bound applies, or the search returned null, the requested
                    // start time is kept.
                    absoluteMinTime = archiveSubParams.StartTime;
                }
            }
            // Closing is wrapped so that a failure while releasing the last search response is
            // only logged. The playback URL below is still built, so the second connection attempt
            // goes ahead.
            try
            {
                if (getResp != null)
                    getResp.Close();
            }
            catch (Exception ex)
            {
                // The message text is fixed, whichever of the two searches produced the response
                // being closed.
                Logger.WriteExceptionInfo(ex, "Архив PINETRON ошибка при поиске минимального фрагмента");
            }
        }

        // Builds the query part of the request. Time is the start in local time as yyyyMMddHHmmss
        // followed by a literal 000, giving 17 digits, and Speed is the signed rate. ToLocalTime
        // treats an unspecified Kind as universal, which matches the universal values the searches
        // return.
        auxiliaryText = String.Format("/playback.cgi?Time={0}000&Speed={1}&",
            absoluteMinTime.ToLocalTime().ToString("yyyyMMddHHmmss"), speedRate);
    }

    /// <summary>
    /// Производит установку соединения
    /// </summary>
    /// <param name="cancelToken"></param>
    /// <returns></returns>
    protected override bool OpenStream(CancellationToken cancelToken)
    {
        // The host is taken from the configured address. If no host part can be extracted, the
        // whole address string is used as the fallback.
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        // Uses the address's port, or 7000 when none is given. int.Parse throws if the extracted
        // port text is not a number, and that exception leaves this method before any connection
        // attempt.
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "7000"));

        // The first attempt uses the requested start unchanged and makes no search requests, so a
        // valid start connects with a single request.
        BuildPlaybackUrl(false);
        // Goes through the wrapper so that the base implementation runs, not this override.
        bool isok = ConnectToChannelBase(cancelToken);
        if (!isok)
        {
            // Only after a failed connection does the start get clamped into the recorded range.
            // Each of the up to two searches can take many HTTP requests before the 90-second
            // limit stops it.
            BuildPlaybackUrl(true);
            //если ошибка подключения, то смещаем время просмотра к ближайшему фрагменту в доступном архиве
            isok = ConnectToChannelBase(cancelToken);
        }
        // When the first attempt fails, the result of the second attempt is returned as is, and no
        // further retry follows.
        return isok;
    }

    /// <summary>
    /// Calls the base OpenStream directly. Calling OpenStream here would dispatch to the override
    /// above and recurse.
    /// </summary>
    private bool ConnectToChannelBase(CancellationToken cancelToken)
    {
        return base.OpenStream(cancelToken);
    }

    /// <summary>
    /// Цикл получения кадров; по его завершении фрагментов для воспроизведения больше нет.
    /// </summary>
    /// <param name="cancelToken"></param>
    protected override void PlaybackLoop(CancellationToken cancelToken)
    {
        // When the base loop returns normally, this always throws, so the caller sees every normal
        // end of frame reception as the archive running out. An exception thrown by the base loop
        // propagates instead of this one.
        base.PlaybackLoop(cancelToken);
        throw new EndOfArchiveException("Нет фрагментов для воспроизведения");
    }

    /// <summary>
    /// Получает время начала первого записанного фрагмента.
    /// </summary>
    /// <param name="conParams">Параметры соединения с архиватором.</param>
    /// <param name="absMinTime">Минимальное время, которое нас интересует (не раньше).</param>
    /// <param name="absMaxTime">Максимальное время, которое нас интересует (не позже).</param>
    /// <param name="getRequest">Запрос, параметры которого надо использовать для обращения к HTTP - серверу.</param>
    /// <param name="getResponse">В этот параметр функция помещает ответ HTTP - сервера.</param>
    /// <param name="responseStream">Поток ответа HTTP - сервера.</param>
    /// <returns>Возвращает время первого записанного фрагмента. null - фрагментов не
    /// найдено.</returns>
    public DateTime? GetMinFragmentsTime(ConnectionParameters conParams,
        DateTime? absMinTime, DateTime? absMaxTime,
        ref HttpWebRequest getRequest, ref HttpWebResponse getResponse, ref Stream responseStream)
    {
        // The whole walk is inside one try. A timeout, a failed request or a bad date all end in a
        // log line and a null result, so null does not distinguish "no recordings" from "search
        // failed".
        try
        {
            // номер канала
            int chNumber = conParams.ChannelNum;
            // On a multi-channel server the channel number is lowered by one and floored at zero;
            // on other devices it is used as is. The helpers then match lines whose channel equals
            // chNumber + 1. Example: multi-channel with ChannelNum 3 gives chNumber 2, which
            // matches channel 3; single-channel with ChannelNum 3 matches channel 4.
            if (conParams.IsMultiChannelServer)
            {
                chNumber--;
                if (chNumber < 0)
                    chNumber = 0;
            }
            // Start of the time budget in milliseconds. Before each HTTP request the elapsed value
            // is compared with 90000 ms, and past that an exception aborts the walk.
            int tickCount = Environment.TickCount;
            // Years are taken in the order the device lists them, so this returns the earliest
            // recording only if the device lists years, months, days, hours and minutes in
            // ascending order.
            List<int> years = GetArchiveYears(conParams, ref getRequest, ref getResponse, ref responseStream);
            int year = -1;
            if (years != null && years.Count > 0)
            {
                for (int yi = 0; yi < years.Count; yi++)
                {
                    year = years[yi];
                    // GetArchiveYears already drops non-positive values, so this test only guards
                    // against a list built some other way.
                    if (year > 0)
                    {
                        // With a lower bound, whole years before its local year are skipped
                        // without a request. BuildPlaybackUrl passes no bounds, so it visits every
                        // year until a hit.
                        if (absMinTime != null
                            && year < absMinTime.Value.ToLocalTime().Year)
                            continue;

                        // Checked before each HTTP request on every level, so the walk stops at
                        // the first check after 90 seconds, not at exactly 90 seconds.
                        if (Environment.TickCount - tickCount > 90000)
                        {
                            throw new Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                        }

                        // Months are not filtered by channel. A month with recordings only on
                        // other channels costs a days request and then yields nothing for this
                        // channel.
                        List<int> months = GetArchiveMonths(conParams, year, ref getRequest, ref getResponse, ref responseStream);
                        if (months != null && months.Count > 0)
                        {
                            for (int mi = 0; mi < months.Count; mi++)
                            {
                                int month = -1;
                                {
                                    // monthInRange is always true here, so every month gets through to
                                    // the bound check below.
                                    bool monthInRange = true;
                                    if (monthInRange)
                                    {
                                        if (monthInRange)
                                        {
                                            month = months[mi];
                                            // Months earlier than the lower bound are skipped only
                                            // within the bound's own year; later years keep all
                                            // their months.
                                            if (absMinTime != null
                                                && year == absMinTime.Value.ToLocalTime().Year
                                                && month < absMinTime.Value.ToLocalTime().Month)
                                                continue;

                                            if (Environment.TickCount - tickCount > 90000)
                                            {
                                                throw new Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                                            }

                                            // Days come back already filtered to those with a
                                            // matching channel line, so an empty list moves the
                                            // walk on to the next month.
                                            List<int> days = GetArchiveDays(conParams, year, month, chNumber,
                                                ref getRequest, ref getResponse, ref responseStream);
                                            if (days != null && days.Count > 0)
                                            {
                                                for (int di = 0; di < days.Count; di++)
                                                {
                                                    int day = -1;
                                                    {
                                                        bool dayInRange = true;
                                                        if (dayInRange)
                                                        {
                                                            if (dayInRange)
                                                            {
                                                                day = days[di];
                                                                // Days before the bound's day are skipped only
                                                                // inside the bound's own year and month.
                                                                if (absMinTime != null
                                                                    && year == absMinTime.Value.ToLocalTime().Year
                                                                    && month == absMinTime.Value.ToLocalTime().Month
                                                                    && day < absMinTime.Value.ToLocalTime().Day)
                                                                    continue;

                                                                if (Environment.TickCount - tickCount > 90000)
                                                                {
                                                                    throw new Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                                                                }
                                                                // An empty hours list makes the walk go on to the
                                                                // next day, so the search moves past gaps until it
                                                                // finds a level with data.
                                                                List<int> hours = GetArchiveHours(conParams, year, month, day, chNumber,
                                                                    ref getRequest, ref getResponse, ref responseStream);

                                                                if (hours != null && hours.Count > 0)
                                                                {
                                                                    for (int hi = 0; hi < hours.Count; hi++)
                                                                    {
                                                                        int hour = -1;
                                                                        {
                                                                            bool hourInRange = true;
                                                                            if (hourInRange)
                                                                            {
                                                                                if (hourInRange)
                                                                                {
                                                                                    hour = hours[hi];
                                                                                    // The hour is compared with the bound only when
                                                                                    // year, month and day all equal the bound's.
                                                                                    if (absMinTime != null
                                                                                        && year == absMinTime.Value.ToLocalTime().Year
                                                                                        && month == absMinTime.Value.ToLocalTime().Month
                                                                                        && day == absMinTime.Value.ToLocalTime().Day
                                                                                        && hour < absMinTime.Value.ToLocalTime().Hour)
                                                                                        continue;

                                                                                    if (Environment.TickCount - tickCount > 90000)
                                                                                    {
                                                                                        throw new Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                                                                                    }

                                                                                    // A minutes list can be empty even when the hour was
                                                                                    // listed, and then the walk goes on to the next
                                                                                    // hour.
                                                                                    List<int> minutes = GetArchiveMinutes(conParams, year, month, day, hour, chNumber,
                                                                                        ref getRequest, ref getResponse, ref responseStream);

                                                                                    if (minutes != null && minutes.Count > 0)
                                                                                    {
                                                                                        // The minute is not compared with the lower bound,
                                                                                        // so within the bound's own hour the first listed
                                                                                        // minute is taken, even one before the bound's
                                                                                        // minute.
                                                                                        int minute = -1;
                                                                                        for (int mini = 0; mini < minutes.Count; mini++)
                                                                                        {
                                                                                            bool minuteInRange = true;
                                                                                            if (minuteInRange)
                                                                                            {
                                                                                                minute = minutes[mini];
                                                                                                // Returns the first listed minute of the first hour
                                                                                                // that has any, with seconds set to zero. It is
                                                                                                // built as local time and converted to universal
                                                                                                // time. Example: hour 7 with minutes [15, 16] gives
                                                                                                // 07:15:00 local.
                                                                                                return new DateTime(year, month, day,
                                                                                                    hour, minute, 0, DateTimeKind.Local).ToUniversalTime();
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
                            }
                        }
                    }
                }
            }
        }
        catch (ThreadAbortException ex)
        {
            // On the .NET Framework, a ThreadAbortException is raised again when this catch block
            // ends. An aborted search is therefore logged but keeps unwinding and does not reach
            // the null return.
            Logger.Log(ex.Message + " get min fragments pinetron");
        }
        catch (Exception ex)
        {
            // Also catches the 90-second timeout thrown above, and an ArgumentOutOfRangeException
            // from the DateTime constructor if the device reports an impossible date such as day
            // 31 of a 30-day month.
            Logger.Log(ex.Message + " get min fragments pinetron");
        }
        // Reached when no level produced a minute, or after a logged failure.
        return null;
    }

    /// <summary>
    /// Получает время начала последнего записанного фрагмента.
    /// </summary>
    /// <param name="conParams">Параметры соединения с архиватором.</param>
    /// <param name="absMinTime">Минимальное время, которое нас интересует (не раньше).</param>
    /// <param name="absMaxTime">Максимальное время, которое нас интересует (не позже).</param>
    /// <param name="getRequest">Запрос, параметры которого надо использовать для обращения к HTTP - серверу.</param>
    /// <param name="getResponse">В этот параметр функция помещает ответ HTTP - сервера.</param>
    /// <param name="responseStream">Поток ответа HTTP - сервера.</param>
    /// <returns>Возвращает время последнего записанного фрагмента. null - фрагментов не
    /// найдено.</returns>
    public static DateTime? GetMaxFragmentsTime(ConnectionParameters conParams,
        DateTime? absMinTime, DateTime? absMaxTime,
        ref HttpWebRequest getRequest, ref HttpWebResponse getResponse, ref Stream responseStream)
    {
        // Mirror of the earliest-time search with every list reversed, so it reports the latest
        // recording when the device lists in ascending order. Unlike GetMinFragmentsTime it is
        // static, so it can be called without an instance.
        try
        {
            // номер канала
            int chNumber = conParams.ChannelNum;
            // Same channel mapping as the other searches: lowered by one on multi-channel servers
            // and floored at zero, then matched as chNumber + 1 in the helpers.
            if (conParams.IsMultiChannelServer)
            {
                chNumber--;
                if (chNumber < 0)
                    chNumber = 0;
            }
            // The time budget starts here and applies to the whole descending walk. Exceeding
            // 90000 ms at any check ends the search with null.
            int tickCount = Environment.TickCount;
            List<int> years = GetArchiveYears(conParams, ref getRequest, ref getResponse, ref responseStream);
            if (years != null && years.Count > 0)
            {
                // Each helper returns a new list, so reversing it in place affects only this walk.
                years.Reverse();
                for (int yi = 0; yi < years.Count; yi++)
                {
                    int year = years[yi];
                    if (year > 0)
                    {
                        // With an upper bound, years after the bound's local year are skipped;
                        // without one, the newest listed year is tried first.
                        if (absMaxTime != null
                            && year > absMaxTime.Value.ToLocalTime().Year)
                            continue;

                        if (Environment.TickCount - tickCount > 90000)
                        {
                            throw new Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                        }

                        // Months are fetched without a channel filter, just as in the
                        // earliest-time search.
                        List<int> months = GetArchiveMonths(conParams, year, ref getRequest, ref getResponse, ref responseStream);
                        if (months != null && months.Count > 0)
                        {
                            // After reversal the latest month is tried first. If it has no
                            // matching days, the walk falls back to earlier months.
                            months.Reverse();
                            for (int mi = 0; mi < months.Count; mi++)
                            {
                                int month = -1;
                                {
                                    bool monthInRange = true;
                                    if (monthInRange)
                                    {
                                        if (monthInRange)
                                        {
                                            month = months[mi];
                                            // Months after the upper bound are skipped only within
                                            // the bound's year.
                                            if (absMaxTime != null
                                                && year == absMaxTime.Value.ToLocalTime().Year
                                                && month > absMaxTime.Value.ToLocalTime().Month)
                                                continue;

                                            if (Environment.TickCount - tickCount > 90000)
                                            {
                                                throw new Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                                            }

                                            // Days are already filtered to the channel, so an
                                            // empty list moves the walk to the previous month.
                                            List<int> days = GetArchiveDays(conParams, year, month, chNumber,
                                                ref getRequest, ref getResponse, ref responseStream);
                                            if (days != null && days.Count > 0)
                                            {
                                                // Newest day first, so within a month the search
                                                // goes back day by day until one has matching hours.
                                                days.Reverse();
                                                for (int di = 0; di < days.Count; di++)
                                                {
                                                    int day = -1;
                                                    {
                                                        bool dayInRange = true;
                                                        if (dayInRange)
                                                        {
                                                            if (dayInRange)
                                                            {
                                                                day = days[di];
                                                                // Days after the bound's day are skipped only inside
                                                                // the bound's own year and month.
                                                                if (absMaxTime != null
                                                                    && year == absMaxTime.Value.ToLocalTime().Year
                                                                    && month == absMaxTime.Value.ToLocalTime().Month
                                                                    && day > absMaxTime.Value.ToLocalTime().Day)
                                                                    continue;

                                                                if (Environment.TickCount - tickCount > 90000)
                                                                {
                                                                    throw new Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                                                                }
                                                                // A day can be listed with a channel match and still
                                                                // return no hours, and then the previous day is
                                                                // tried.
                                                                List<int> hours = GetArchiveHours(conParams, year, month, day, chNumber,
                                                                    ref getRequest, ref getResponse, ref responseStream);

                                                                if (hours != null && hours.Count > 0)
                                                                {
                                                                    // Newest hour first. The hour variable is declared
                                                                    // outside the loop here, unlike in the earliest-time
                                                                    // search, but each pass assigns it before use.
                                                                    hours.Reverse();
                                                                    int hour = -1;
                                                                    for (int hi = 0; hi < hours.Count; hi++)
                                                                    {
                                                                        {
                                                                            bool hourInRange = true;
                                                                            if (hourInRange)
                                                                            {
                                                                                if (hourInRange)
                                                                                {
                                                                                    hour = hours[hi];
                                                                                    // The hour is compared with the upper bound only
                                                                                    // when year, month and day all match the bound's.
                                                                                    if (absMaxTime != null
                                                                                        && year == absMaxTime.Value.ToLocalTime().Year
                                                                                        && month == absMaxTime.Value.ToLocalTime().Month
                                                                                        && day == absMaxTime.Value.ToLocalTime().Day
                                                                                        && hour > absMaxTime.Value.ToLocalTime().Hour)
                                                                                        continue;

                                                                                    if (Environment.TickCount - tickCount > 90000)
                                                                                    {
                                                                                        throw new Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                                                                                    }

                                                                                    // One request per hour visited, so an hour with no
                                                                                    // minutes costs a request and then the previous hour
                                                                                    // is tried.
                                                                                    List<int> minutes = GetArchiveMinutes(conParams, year, month, day, hour, chNumber,
                                                                                        ref getRequest, ref getResponse, ref responseStream);

                                                                                    if (minutes != null && minutes.Count > 0)
                                                                                    {
                                                                                        // After reversal the first element is the last
                                                                                        // listed minute, and the minute is not checked
                                                                                        // against the upper bound.
                                                                                        minutes.Reverse();
                                                                                        int minute = -1;
                                                                                        for (int mini = 0; mini < minutes.Count; mini++)
                                                                                        {
                                                                                            bool minuteInRange = true;
                                                                                            if (minuteInRange)
                                                                                            {
                                                                                                minute = minutes[mini];
                                                                                                // Example: if the newest hour is 11 with minutes [0,
                                                                                                // 1, 58], the reversed list starts with 58, and the
                                                                                                // result is 11:58:00 local converted to universal
                                                                                                // time.
                                                                                                return new DateTime(year, month, day,
                                                                                                    hour, minute, 0, DateTimeKind.Local).ToUniversalTime();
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
                            }
                        }
                    }
                }
            }
        }
        catch (ThreadAbortException ex)
        {
            // As in the earliest-time search, a thread abort is raised again after this block, so
            // this path logs and keeps unwinding rather than returning null.
            Logger.Log(ex.Message + " get max fragments pinetron");
        }
        catch (Exception ex)
        {
            // Covers the 90-second timeout, failed requests, and impossible dates from the
            // DateTime constructor; all of them give null.
            Logger.Log(ex.Message + " get max fragments pinetron");
        }
        return null;
    }

    /// <summary>
    /// Получает список записанных фрагментов.
    /// </summary>
    /// <returns>Список записанных фрагментов.
    /// null - ошибка при поиске фрагментов.</returns>
    public static List<ArchiveFragment> GetArchiveFragments(ConnectionParameters conParams, DateTime startTime, DateTime endTime)
    {
        // номер канала
        int chNumber = conParams.ChannelNum;
        // Channel number for the helpers: lowered by one on multi-channel servers and floored at
        // zero, then matched as chNumber + 1.
        if (conParams.IsMultiChannelServer)
        {
            chNumber--;
            if(chNumber < 0)
                chNumber = 0;
        }
        // A single 90-second budget covers the whole listing. If it runs out, the collected
        // fragments are discarded and null is returned.
        int tickCount = Environment.TickCount;
        // An empty list means no recorded minute fell in the range, while null means the search
        // failed or timed out.
        List<ArchiveFragment> result = new List<ArchiveFragment>();
        // Holders shared by reference with every helper; only the response left in getResponse is
        // closed in finally.
        HttpWebRequest getRequest = null;
        HttpWebResponse getResponse = null;
        Stream responseStream = null;
        try
        {
            NetworkCredential nc = new NetworkCredential(conParams.Login, conParams.Password);

            // Bounds are converted to local time, because the device reports local calendar parts.
            // A universal or unspecified startTime is shifted by the machine's offset.
            DateTime minTime = startTime.ToLocalTime();
            DateTime maxTime = endTime.ToLocalTime();

            // Years are visited in device order, and the fragments come out in that order.
            List<int> years = GetArchiveYears(conParams, ref getRequest, ref getResponse, ref responseStream);
            int year = -1;
            if (years != null && years.Count > 0)
            {
                // Each listed year is kept only if it falls between the bounds' years, inclusive.
                // Example: a range inside one calendar year accepts only that year. If startTime
                // is later than endTime, the inner loop does not run and the result is empty.
                for (int yi = 0; yi < years.Count; yi++)
                {
                    year = -1;
                    for (int yi2 = minTime.Year; yi2 <= maxTime.Year; yi2++)
                    {
                        if (years[yi] == yi2)
                        {
                            year = years[yi];
                            break;
                        }
                    }

                    // A year left at -1 is out of range and is skipped without a months request.
                    if (year > 0)
                    {
                        if (Environment.TickCount - tickCount > 90000)
                        {
                            throw new Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                        }

                        List<int> months = GetArchiveMonths(conParams, year, ref getRequest, ref getResponse, ref responseStream);
                        if (months != null && months.Count > 0)
                        {
                            int month = -1;
                            for (int mi = 0; mi < months.Count; mi++)
                            {
                                bool monthInRange = true;
                                // Month limits apply only in the boundary years. Example: a range
                                // from month 3 of one year to month 2 of the next keeps months 3
                                // to 12 in the first year and 1 to 2 in the second. A year
                                // strictly between the two keeps all months.
                                if(year == minTime.Year
                                    && months[mi] < minTime.Month)
                                    monthInRange = false;

                                if (year == maxTime.Year
                                    && months[mi] > maxTime.Month)
                                    monthInRange = false;

                                if (monthInRange)
                                {
                                    month = months[mi];
                                    // Checked before each months, days, hours and minutes request;
                                    // the same timeout ends this walk at whichever level it trips.
                                    if (Environment.TickCount - tickCount > 90000)
                                    {
                                        throw new Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                                    }

                                    // Only days with a matching channel line come back, so days
                                    // recorded only on other channels never cost an hours request.
                                    List<int> days = GetArchiveDays(conParams, year, month, chNumber, ref getRequest, ref getResponse, ref responseStream);
                                    if (days != null && days.Count > 0)
                                    {
                                        int day = -1;
                                        for (int di = 0; di < days.Count; di++)
                                        {
                                            bool dayInRange = true;
                                            // The lower day limit applies only in the bound's own
                                            // year and month; the upper limit below works the same
                                            // way for the end.
                                            if (year == minTime.Year
                                                && month == minTime.Month
                                                && days[di] < minTime.Day)
                                                dayInRange = false;

                                            if (year == maxTime.Year
                                                && month == maxTime.Month
                                                && days[di] > maxTime.Day)
                                                dayInRange = false;

                                            if (dayInRange)
                                            {
                                                day = days[di];
                                                if (Environment.TickCount - tickCount > 90000)
                                                {
                                                    throw new Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                                                }
                                                // Each day in range costs one hours request, and
                                                // every in-range hour then costs one minutes
                                                // request.
                                                List<int> hours = GetArchiveHours(conParams, year, month, day, chNumber, ref getRequest, ref getResponse, ref responseStream);

                                                if (hours != null && hours.Count > 0)
                                                {
                                                    int hour = -1;
                                                    for (int hi = 0; hi < hours.Count; hi++)
                                                    {
                                                        // Hour 0 is a valid hour, and the helper keeps
                                                        // values 0 to 23, so midnight hours are included.
                                                        bool hourInRange = true;
                                                        if (year == minTime.Year
                                                            && month == minTime.Month
                                                            && day == minTime.Day
                                                            && hours[hi] < minTime.Hour)
                                                            hourInRange = false;

                                                        if (year == maxTime.Year
                                                            && month == maxTime.Month
                                                            && day == maxTime.Day
                                                            && hours[hi] > maxTime.Hour)
                                                            hourInRange = false;

                                                        if (hourInRange)
                                                        {
                                                            hour = hours[hi];
                                                            if (Environment.TickCount - tickCount > 90000)
                                                            {
                                                                throw new Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                                                            }

                                                            // Minutes for this hour, filtered to the channel by
                                                            // the helper.
                                                            List<int> minutes = GetArchiveMinutes(conParams, year, month, day, hour, chNumber, ref getRequest, ref getResponse, ref responseStream);

                                                            if (minutes != null && minutes.Count > 0)
                                                            {
                                                                int minute = -1;
                                                                for (int mini = 0; mini < minutes.Count; mini++)
                                                                {
                                                                    bool minuteInRange = true;
                                                                    // Seconds are ignored at both ends. Example: with a
                                                                    // start of 12:30:45, minute 30 is not below 30, so
                                                                    // the fragment starting 12:30:00 is included; with
                                                                    // an end of 12:40:10, minute 40 is included.
                                                                    if(year == minTime.Year
                                                                        && month == minTime.Month
                                                                        && day == minTime.Day
                                                                        && hour == minTime.Hour
                                                                        && minutes[mini] < minTime.Minute)
                                                                        minuteInRange = false;

                                                                    if (year == maxTime.Year
                                                                        && month == maxTime.Month
                                                                        && day == maxTime.Day
                                                                        && hour == maxTime.Hour
                                                                        && minutes[mini] > maxTime.Minute)
                                                                        minuteInRange = false;

                                                                    if (minuteInRange)
                                                                    {
                                                                        minute = minutes[mini];
                                                                        // Each recorded minute becomes its own one-minute
                                                                        // fragment, from the minute to the next minute, both
                                                                        // in universal time. Adjacent minutes are not
                                                                        // merged, so a fully recorded hour yields up to 60
                                                                        // fragments, and a minute listed twice yields two.
                                                                        result.Add(new ArchiveFragment(new DateTime(year, month, day, hour, minute, 0, 
                                                                            DateTimeKind.Local).ToUniversalTime(), new DateTime(year, month, day, hour, minute, 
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
        }
        catch (ThreadAbortException ex)
        {
            // Under the .NET Framework the abort is raised again after this block, but finally
            // still closes the response first.
            Logger.Log(ex.Message+" get fragments pinetron");
            return null;
        }
        catch (Exception ex)
        {
            // Any failure, including the timeout and an impossible date from the device, discards
            // the partial list.
            Logger.Log(ex.Message + " get fragments pinetron");
            return null;
        }
        finally
        {
            // Only the last response handed back through the shared ref is closed here, on
            // every exit path.
            if (getResponse != null)
                getResponse.Close();
        }
        // Reached only when the walk finished within the budget without an exception.
        return result;
    }

    /// <summary>
    /// Получает список записанных годов.
    /// </summary>
    /// <param name="conParams"></param>
    /// <param name="getRequest"></param>
    /// <param name="getResponse"></param>
    /// <param name="responseStream"></param>
    /// <returns></returns>
    protected static List<int> GetArchiveYears(ConnectionParameters conParams, ref HttpWebRequest getRequest, 
        ref HttpWebResponse getResponse, ref Stream responseStream)
    {
        // A new list on each call, so callers may reverse or change it.
        List<int> years = new List<int>();

        NetworkCredential nc = new NetworkCredential(conParams.Login, conParams.Password);

        // The address is used whole, including any port, unlike OpenStream, which splits it into
        // host and port.
        string getString = string.Format("http://{0}{1}", conParams.Address, "/search.cgi");

        // One HTTP GET per call, with the connection's login and password as credentials,
        // returning the response split into lines or null.
        String[] getResult = CameraHttpClient3.GetLines(nc, getString);

        // At least three lines are needed, because the first and last lines are skipped. Example:
        // a four-line response has its lines at indexes 1 and 2 parsed.
        if (getResult != null && getResult.Length > 2)
        {
            for (int i = 1; i < getResult.Length - 1; i++)
            {
                int tmpYear = -1;
                // Lines that are not plain integers, or are zero or negative, are dropped
                // silently; a duplicate year is added twice.
                if (int.TryParse(getResult[i], out tmpYear) && tmpYear > 0)
                {
                    years.Add(tmpYear);
                }
            }
        }
        return years;
    }

    /// <summary>
    /// Получает список записанных месяцев за указанный год.
    /// </summary>
    /// <param name="conParams"></param>
    /// <param name="year"></param>
    /// <param name="getRequest"></param>
    /// <param name="getResponse"></param>
    /// <param name="responseStream"></param>
    /// <returns></returns>
    protected static List<int> GetArchiveMonths(ConnectionParameters conParams, int year, ref HttpWebRequest getRequest,
        ref HttpWebResponse getResponse, ref Stream responseStream)
    {
        // A new list per call; values come out in the order the device lists them.
        List<int> months = new List<int>();

        NetworkCredential nc = new NetworkCredential(conParams.Login, conParams.Password);

        // Adds year to the query; the request and credentials otherwise match the years request.
        string getString = string.Format("http://{0}{1}", conParams.Address, "/search.cgi?year=" + year.ToString());

        String[] getResult = CameraHttpClient3.GetLines(nc, getString);

        // At least five lines are needed, because the first three and the last two are skipped.
        // Example: a seven-line response has only its lines at indexes 3 and 4 parsed.
        if (getResult != null && getResult.Length > 4)
        {
            for (int i = 3; i < getResult.Length - 2; i++)
            {
                int tmpMonth = -1;
                // Only integers from 1 to 12 are kept; any other line in the body is ignored.
                if (int.TryParse(getResult[i], out tmpMonth) && tmpMonth > 0 && tmpMonth < 13)
                {
                    months.Add(tmpMonth);
                }
            }
        }
        return months;
    }

    /// <summary>
    /// Получает список записанных дней месяца для указанного месяца и года.
    /// </summary>
    /// <param name="conParams"></param>
    /// <param name="year"></param>
    /// <param name="month"></param>
    /// <param name="getRequest"></param>
    /// <param name="getResponse"></param>
    /// <param name="responseStream"></param>
    /// <returns></returns>
    protected static List<int> GetArchiveDays(ConnectionParameters conParams, int year, int month, int chNum,
        ref HttpWebRequest getRequest, ref HttpWebResponse getResponse, ref Stream responseStream)
    {
        // A day is added once for each matching channel line under it, so the list follows device
        // order and can repeat a day if its channel line repeats.
        List<int> days = new List<int>();

        NetworkCredential nc = new NetworkCredential(conParams.Login, conParams.Password);

        // Narrows the search to one month; the channel is not part of the query and is filtered
        // while parsing.
        string getString = string.Format("http://{0}{1}", conParams.Address, "/search.cgi?year=" + year.ToString() + "&month=" + month.ToString());

        String[] getResult = CameraHttpClient3.GetLines(nc, getString);

        //<Month>10
        //<Day>1
        //<Channel>2
        //<Channel>3
        //<Channel>4
        //</Day>
        //<Day>2
        //<Channel>2
        //<Channel>3
        //</Day>
        //<Day>28 
        //<Channel>2
        //<Channel>3
        //<Channel>4
        //</Day>
        //<Day>29
        //<Channel>2 
        //<Channel>3
        //<Channel>4

        if (getResult != null && getResult.Length > 3)
        {
            // Holds the day of the currently open day block. It is reset to -1 at each day opening
            // line and at each closing line, so channel lines outside a parsed day are ignored.
            // Parsing starts at index 3 and skips the last line.
            int day = -1;
            for (int i = 3; i < getResult.Length - 1; i++)
            {
                // The test is case-insensitive because both sides are upper-cased. A closing line
                // does not contain the opening text, because of the slash, so it falls through to
                // the next branch.
                if (getResult[i].ToUpperInvariant().Contains("<Day".ToUpperInvariant()))
                {
                    day = -1;
                    int startIndex = getResult[i].ToUpperInvariant().IndexOf("<Day".ToUpperInvariant());
                    if (startIndex >= 0)
                    {
                        int endIndex = getResult[i].ToUpperInvariant().LastIndexOf(">".ToUpperInvariant());
                        // The day number is the text between the end of the tag name and the last
                        // '>' on the line. If that '>' comes right after the tag name, there is
                        // nothing to parse and the day stays -1.
                        if (endIndex > startIndex + "<Day".ToUpperInvariant().Length)
                        {
                            int tmpDay = -1;
                            // int.TryParse with default styles accepts surrounding whitespace.
                            // Values outside 1 to 31 leave the day at -1, and its channel lines
                            // are then ignored.
                            if (int.TryParse(getResult[i].ToUpperInvariant().Substring(startIndex + 
                                "<Day".ToUpperInvariant().Length, endIndex - (startIndex + "<Day".ToUpperInvariant().Length)), out tmpDay)
                                && tmpDay > 0 && tmpDay < 32)
                            {
                                day = tmpDay;
                            }
                        }
                    }
                }
                else if (getResult[i].ToUpperInvariant().Contains("</Day".ToUpperInvariant()))
                {
                    // Closing the block stops channel lines that follow it from being counted for
                    // the previous day.
                    day = -1;
                }
                else if (day > 0 && getResult[i].ToUpperInvariant().Contains("<Channel".ToUpperInvariant()))
                {
                    // A channel line counts only while a day is open, that is, while day is above
                    // zero.
                    int startIndex = getResult[i].ToUpperInvariant().IndexOf("<Channel".ToUpperInvariant());
                    if (startIndex >= 0)
                    {
                        int endIndex = getResult[i].ToUpperInvariant().LastIndexOf(">".ToUpperInvariant());
                        if (endIndex > startIndex + "<Channel".ToUpperInvariant().Length)
                        {
                            int tmpChNum = -1;
                            // The channel is parsed like the day, from the text between the tag
                            // name and the last '>'. It must equal chNum + 1; other channels are
                            // ignored.
                            if (int.TryParse(getResult[i].ToUpperInvariant().Substring(startIndex +
                                "<Channel".ToUpperInvariant().Length, endIndex - (startIndex + "<Channel".ToUpperInvariant().Length)), out tmpChNum)
                                && tmpChNum == chNum + 1)
                            {
                                days.Add(day);
                            }
                        }
                    }
                }
            }
        }
        return days;
    }

    /// <summary>
    /// Получает список записанных часов для указанного дня, месяца и года.
    /// </summary>
    /// <param name="conParams"></param>
    /// <param name="year"></param>
    /// <param name="month"></param>
    /// <param name="day"></param>
    /// <param name="chNum"></param>
    /// <param name="getRequest"></param>
    /// <param name="getResponse"></param>
    /// <param name="responseStream"></param>
    /// <returns></returns>
    protected static List<int> GetArchiveHours(ConnectionParameters conParams, int year, int month, int day, int chNum,
        ref HttpWebRequest getRequest, ref HttpWebResponse getResponse, ref Stream responseStream)
    {
        // Built the same way as the days list: an hour is added once for each matching channel
        // line inside its block.
        List<int> hours = new List<int>();

        NetworkCredential nc = new NetworkCredential(conParams.Login, conParams.Password);

        // Adds year, month and day to the query; the channel is again filtered only while parsing.
        string getString = string.Format("http://{0}{1}", conParams.Address, "/search.cgi?year=" + year.ToString() + "&month=" + month.ToString() + "&day=" + day.ToString());

        String[] getResult = CameraHttpClient3.GetLines(nc, getString);

        //<Day>1
        //<Hour>5
        //<Channel>2
        //<Channel>3
        //<Channel>4
        //</Hour>
        //<Hour>6
        //<Channel>2
        //<Channel>3
        //<Channel>4
        //</Hour>
        //<Hour>7
        //<Channel>2
        //<Channel>3
        //<Channel>4
        //</Hour>
        //</Day>

        if (getResult != null && getResult.Length > 5)
        {
            // Starts at -1 rather than 0, because 0 is a valid hour. Parsing needs more than five
            // lines and starts at index 4.
            int hour = -1;
            for (int i = 4; i < getResult.Length - 1; i++)
            {
                if (getResult[i].ToUpperInvariant().Contains("<Hour".ToUpperInvariant()))
                {
                    hour = -1;
                    int startIndex = getResult[i].ToUpperInvariant().IndexOf("<Hour".ToUpperInvariant());
                    if (startIndex >= 0)
                    {
                        int endIndex = getResult[i].ToUpperInvariant().LastIndexOf(">".ToUpperInvariant());
                        // The hour is the text between the end of the tag name and the line's last
                        // '>'; nothing is parsed when that '>' comes right after the tag name.
                        if (endIndex > startIndex + "<Hour".ToUpperInvariant().Length)
                        {
                            int tmpHour = -1;
                            // Accepts 0 to 23; anything else leaves the hour at -1, and its
                            // channel lines are ignored.
                            if (int.TryParse(getResult[i].ToUpperInvariant().Substring(startIndex +
                                "<Hour".ToUpperInvariant().Length, endIndex - (startIndex + "<Hour".ToUpperInvariant().Length)), out tmpHour)
                                && tmpHour >= 0 && tmpHour < 24)
                            {
                                hour = tmpHour;
                            }
                        }
                    }
                }
                else if (getResult[i].ToUpperInvariant().Contains("</Hour".ToUpperInvariant()))
                {
                    // Closes the hour block, so later channel lines are not counted for it.
                    hour = -1;
                }
                else if (hour >= 0 && getResult[i].ToUpperInvariant().Contains("<Channel".ToUpperInvariant()))
                {
                    int startIndex = getResult[i].ToUpperInvariant().IndexOf("<Channel".ToUpperInvariant());
                    if (startIndex >= 0)
                    {
                        int endIndex = getResult[i].ToUpperInvariant().LastIndexOf(">".ToUpperInvariant());
                        if (endIndex > startIndex + "<Channel".ToUpperInvariant().Length)
                        {
                            int tmpChNum = -1;
                            // The channel must equal chNum + 1; each such line adds the current
                            // hour once.
                            if (int.TryParse(getResult[i].ToUpperInvariant().Substring(startIndex +
                                "<Channel".ToUpperInvariant().Length, endIndex - (startIndex + "<Channel".ToUpperInvariant().Length)), out tmpChNum)
                                && tmpChNum == chNum + 1)
                            {
                                hours.Add(hour);
                            }
                        }
                    }
                }
            }
        }
        return hours;
    }

    /// <summary>
    /// Получает список записанных минут для указанного дня, месяца и года, часа.
    /// </summary>
    /// <param name="conParams"></param>
    /// <param name="year"></param>
    /// <param name="month"></param>
    /// <param name="day"></param>
    /// <param name="chNum"></param>
    /// <param name="getRequest"></param>
    /// <param name="getResponse"></param>
    /// <param name="responseStream"></param>
    /// <returns></returns>
    protected static List<int> GetArchiveMinutes(ConnectionParameters conParams, int year, int month, int day, int hour, int chNum,
        ref HttpWebRequest getRequest, ref HttpWebResponse getResponse, ref Stream responseStream)
    {
        // Minutes are added once per matching channel line after a time marker, in device order.
        List<int> minutes = new List<int>();

        NetworkCredential nc = new NetworkCredential(conParams.Login, conParams.Password);

        // The narrowest query: year, month, day and hour.
        string getString = string.Format("http://{0}{1}", conParams.Address, "/search.cgi?year=" + year.ToString() + "&month=" + month.ToString() + "&day=" + day.ToString() + "&hour=" + hour.ToString());

        String[] getResult = CameraHttpClient3.GetLines(nc, getString);

        // Needs more than five lines; parsing starts at index 4 and skips the last line.
        if (getResult != null && getResult.Length > 5)
        {
            // Unlike the day and hour parsers, no closing line resets this. A minute stays current
            // until the next time marker resets it.
            int minute = -1;
            for (int i = 4; i < getResult.Length - 1; i++)
            {
                if (getResult[i].ToUpperInvariant().Contains("Time:".ToUpperInvariant()))
                {
                    minute = -1;
                    int startIndex = getResult[i].ToUpperInvariant().IndexOf("Time:".ToUpperInvariant());
                    if (startIndex >= 0)
                    {
                        // The minute is the text after the marker, up to the line's last colon. If
                        // the marker's own colon is the last one, nothing is parsed and the minute
                        // stays -1.
                        int endIndex = getResult[i].ToUpperInvariant().LastIndexOf(":".ToUpperInvariant());
                        if (endIndex > startIndex + "Time:".ToUpperInvariant().Length)
                        {
                            int tmpMinute = -1;
                            // Values from 0 to 59 are accepted; a failed parse leaves -1, so
                            // channel lines up to the next marker are ignored.
                            if (int.TryParse(getResult[i].ToUpperInvariant().Substring(startIndex + 
                                "Time:".ToUpperInvariant().Length, endIndex - (startIndex + "Time:".ToUpperInvariant().Length)), out tmpMinute)
                                && tmpMinute >= 0 && tmpMinute < 60)
                            {
                                minute = tmpMinute;
                            }
                        }
                    }
                }
                else if (minute >= 0 && getResult[i].ToUpperInvariant().Contains("<Channel".ToUpperInvariant()))
                {
                    int startIndex = getResult[i].ToUpperInvariant().IndexOf("<Channel".ToUpperInvariant());
                    if (startIndex >= 0)
                    {
                        int endIndex = getResult[i].ToUpperInvariant().LastIndexOf(">".ToUpperInvariant());
                        if (endIndex > startIndex + "<Channel".ToUpperInvariant().Length)
                        {
                            int tmpChNum = -1;
                            // The channel must equal chNum + 1, using the same mapping as the day
                            // and hour parsers.
                            if (int.TryParse(getResult[i].ToUpperInvariant().Substring(startIndex +
                                "<Channel".ToUpperInvariant().Length, endIndex - (startIndex + "<Channel".ToUpperInvariant().Length)), out tmpChNum)
                                && tmpChNum == chNum + 1)
                            {
                                minutes.Add(minute);
                            }
                        }
                    }
                }
            }
        }
        return minutes;
    }

    /// <summary>
    /// Вызывается для обработки полученного видеокадра.
    /// </summary>
    /// <param name="rawVideoFrame"></param>
    protected override void OnFrameDecoded(Gardalor.Frames.Video.RawVideoFrame rawVideoFrame)
    {
        // The base handling runs first, so the single frame of a directionless request is still
        // passed on before the stop is requested.
        base.OnFrameDecoded(rawVideoFrame);

        if (StartFromEnd)
        {
            // Asks the stream to stop after each decoded frame while the flag is set. When that
            // frame arrives, BuildPlaybackUrl has set the flag for a request with no direction.
            RequestStop();
        }
    }
}
