/*
 * Builds the playback request path for a recorder's archive and answers archive queries by walking
 * its search pages. BuildPlaybackUrl turns the requested speed and direction into one signed
 * integer and writes it, with a local 14-digit timestamp, into auxiliaryText. The three public
 * static searches go down through year, month, day, hour and minute. Each level fetches one
 * search.cgi page through CameraHttpClient3.GetLines and parses it with a private list helper, and
 * the minute helper keeps only minutes whose hex video mask has the channel's bit set. Each search
 * throws once 90 seconds of Environment.TickCount have passed, and the catch blocks log every
 * failure and return null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Overrides only URL building; the static search methods read no instance state and can be called
/// without creating a provider.
/// </summary>
public class PinetronXm30ArchivePlaybackProvider : ArchivePlaybackProvider
{
    public PinetronXm30ArchivePlaybackProvider(ConnectionParameters conParams, ArchiveSubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    /// <summary>
    /// When fromArchiveStart is true, the requested StartTime is replaced by a fixed early UTC
    /// instant; direction and speed are worked out the same way in both cases.
    /// </summary>
    protected override void BuildPlaybackUrl(bool fromArchiveStart)
    {
        // Speed 1 stays in force for a Speed of 5 or less, and whenever Forward is null.
        int speed = 1;
        var startTime = archiveSubParams.StartTime;

        if (archiveSubParams.Forward != null)
        {
            // Speed is grouped into steps: above 5 and under 10 gives 2, from 10 up to under 15
            // gives 4, and 15 or more gives 8; for example, Speed 12 gives 4.
            if (archiveSubParams.Speed > 5d)
            {
                if (archiveSubParams.Speed < 10d)
                {
                    speed = 2;
                }
                else if (archiveSubParams.Speed < 15d)
                {
                    speed = 4;
                }
                else
                {
                    speed = 8;
                }
            }

            // Reverse direction is sent as a negative speed, so Speed 12 backwards becomes -4;
            // Forward true keeps the sign.
            if (archiveSubParams.Forward == false)
            {
                speed = -speed;
            }
        }
        else
        {
            // With no direction given, speed stays 1 and the base class is flagged to start from
            // the end.
            StartFromEnd = true;
        }

        if (fromArchiveStart)
        {
            // This also replaces the start time in the StartFromEnd case, but StartFromEnd itself
            // stays set.
            startTime = new DateTime(2000, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
        }

        // StartTime's Kind decides the conversion: a Utc value is shifted to local, a Local value
        // is kept, and ToLocalTime treats an Unspecified value as UTC. Three zeros are appended
        // after the 14 digits, so Time carries 17 digits.
        auxiliaryText = string.Format("/playback.cgi?Time={0}000&Speed={1}&", startTime.ToLocalTime().ToString("yyyyMMddHHmmss"), speed);
    }

    /// <summary>
    /// Returns the earliest minute the device reports for the channel, as UTC. It returns null when
    /// nothing is found, when the search runs out of time, or when any request or parse fails. At
    /// each level it takes the first entry that qualifies, in the order the page lists them, so the
    /// answer is the earliest only if those lists are ascending.
    /// </summary>
    public static DateTime? GetMinFragmentsTime_XM30(ConnectionParameters conParams, DateTime? absMinTime, DateTime? absMaxTime)
    {
        HttpWebRequest getRequest = null;
        HttpWebResponse getResponse = null;
        Stream responseStream = null;
        try
        {
            // On multi-channel servers ChannelNum is 1-based and becomes a 0-based bit index for
            // the VideoMask test, with 0 held at 0. For example, ChannelNum 3 tests bit 2, which
            // is mask value 4. Single-channel devices use ChannelNum unchanged.
            var chNum = conParams.ChannelNum;
            if (conParams.IsMultiChannelServer)
            {
                chNum--;
                if (chNum < 0)
                {
                    chNum = 0;
                }
            }

            // Start of the 90-second budget. TickCount differences stay correct across its
            // wraparound because the subtraction wraps in int arithmetic.
            var startTickCount = Environment.TickCount;

            var cred = new NetworkCredential(conParams.Login, conParams.Password);

            // The same request, response and stream references are passed through every level so
            // CameraHttpClient3 can reuse or replace them. Only the last response is closed here,
            // on every path.
            var years = GetArchiveYears(conParams, ref getRequest, ref getResponse, ref responseStream);
            int year = -1;
            // A null or empty year list skips the walk, and the method returns null.
            if ((years != null) && (years.Count > 0))
            {
                for (int i = 0; i < years.Count; i++)
                {
                    year = years[i];
                    // Year values of 0 or below are ignored. Years before absMinTime's local year
                    // are skipped without fetching their months.
                    if (year > 0)
                    {
                        // absMinTime is compared in local time because the page values are local
                        // calendar fields, as the final Local DateTime construction shows.
                        if ((absMinTime != null) && (year < absMinTime.Value.ToLocalTime().Year))
                        {
                            continue;
                        }

                        // The budget is checked before each page fetch at the year, month, day and
                        // hour levels. The thrown exception is caught below, logged and turned
                        // into null.
                        if (Environment.TickCount - startTickCount > 90000)
                        {
                            throw new System.Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                        }

                        // One HTTP request is made per surviving parent entry at every level, so a
                        // long archive multiplies requests, and the 90-second budget limits them.
                        var months = GetArchiveMonths(conParams, year, ref getRequest, ref getResponse, ref responseStream);
                        if ((months != null) && (months.Count > 0))
                        {
                            int month = -1;
                            for (int j = 0; j < months.Count; j++)
                            {
                                var monthInRange = true;
                                if (monthInRange)
                                {
                                    month = months[j];
                                    // A month is pruned only in absMinTime's own year. For
                                    // example, with absMinTime in local month 5, months 1 to 4 of
                                    // that year are skipped, while every month of later years is
                                    // searched.
                                    if ((absMinTime != null) && (year == absMinTime.Value.ToLocalTime().Year) && (month < absMinTime.Value.ToLocalTime().Month))
                                    {
                                        continue;
                                    }

                                    if (Environment.TickCount - startTickCount > 90000)
                                    {
                                        throw new System.Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                                    }

                                    var days = GetArchiveDays_XM30(conParams, year, month, ref getRequest, ref getResponse, ref responseStream);
                                    if ((days != null) && (days.Count > 0))
                                    {
                                        int day = -1;
                                        for (int k = 0; k < days.Count; k++)
                                        {
                                            var dayInRange = true;
                                            if (dayInRange)
                                            {
                                                day = days[k];

                                                // Days, then hours, are pruned the same way, and
                                                // only while every higher field equals absMinTime's.
                                                // Minutes are not compared, so the result can fall
                                                // earlier within absMinTime's hour.
                                                if ((absMinTime != null) && (year == absMinTime.Value.ToLocalTime().Year) && (month == absMinTime.Value.ToLocalTime().Month) && (day < absMinTime.Value.ToLocalTime().Day))
                                                {
                                                    continue;
                                                }

                                                if (Environment.TickCount - startTickCount > 90000)
                                                {
                                                    throw new System.Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                                                }

                                                var hours = GetArchiveHours_XM30(conParams, year, month, day, ref getRequest, ref getResponse, ref responseStream);
                                                if ((hours != null) && (hours.Count > 0))
                                                {
                                                    int hour = -1;
                                                    for (int l = 0; l < hours.Count; l++)
                                                    {
                                                        var hourInRange = true;
                                                        if (hourInRange)
                                                        {
                                                            hour = hours[l];

                                                            if ((absMinTime != null) && (year == absMinTime.Value.ToLocalTime().Year) && (month == absMinTime.Value.ToLocalTime().Month) && (day == absMinTime.Value.ToLocalTime().Day) && (hour < absMinTime.Value.ToLocalTime().Hour))
                                                            {
                                                                continue;
                                                            }

                                                            if (Environment.TickCount - startTickCount > 90000)
                                                            {
                                                                throw new System.Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                                                            }

                                                            // Only the minute page depends on the channel; days
                                                            // and hours are listed without chNum. An hour whose
                                                            // recordings belong only to other channels therefore
                                                            // costs a minute fetch and yields no minutes.
                                                            var minutes = GetArchiveMinutes_XM30(conParams, year, month, day, hour, chNum, ref getRequest, ref getResponse, ref responseStream);
                                                            if ((minutes != null) && (minutes.Count > 0))
                                                            {
                                                                int minute = -1;
                                                                for (int m = 0; m < minutes.Count; m++)
                                                                {
                                                                    var minuteInRange = true;
                                                                    if (minuteInRange)
                                                                    {
                                                                        minute = minutes[m];
                                                                        // The first minute of the first hour that lists any
                                                                        // minute ends the whole search. An empty minute list
                                                                        // falls through to the next hour, day, month or
                                                                        // year.
                                                                        var startTime = new DateTime(year, month, day, hour, minute, 0, DateTimeKind.Local);
                                                                        // Returning here still runs the finally block, which
                                                                        // closes the response being held.
                                                                        return startTime.ToUniversalTime();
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

            if (getResponse != null)
            {
                getResponse.Close();
            }
        }
        catch (System.Threading.ThreadAbortException ex)
        {
            Logger.Log(ex.Message + " get min fragments pinetron XM30");
        }
        catch (Exception ex)
        {
            Logger.Log(ex.Message + " get min fragments pinetron XM30");
        }
        finally
        {
            if (getResponse != null)
            {
                getResponse.Close();
            }
        }

        return null;
    }

    /// <summary>
    /// Mirror of GetMinFragmentsTime_XM30 that returns the latest recorded minute as UTC. Each list
    /// is reversed before walking, and pruning drops entries after absMaxTime instead of before
    /// absMinTime.
    /// </summary>
    public static DateTime? GetMaxFragmentsTime_XM30(ConnectionParameters conParams, DateTime? absMinTime, DateTime? absMaxTime)
    {
        HttpWebRequest getRequest = null;
        HttpWebResponse getResponse = null;
        Stream responseStream = null;
        try
        {
            var chNum = conParams.ChannelNum;
            if (conParams.IsMultiChannelServer)
            {
                chNum--;
                if (chNum < 0)
                {
                    chNum = 0;
                }
            }

            var startTickCount = Environment.TickCount;

            var cred = new NetworkCredential(conParams.Login, conParams.Password);

            var years = GetArchiveYears(conParams, ref getRequest, ref getResponse, ref responseStream);
            int year = -1;
            if ((years != null) && (years.Count > 0))
            {
                // Reversing in place gives a latest-first walk when the page lists ascend. The
                // helpers build a new list per call, so nothing else sees the change.
                years.Reverse();
                for (int i = 0; i < years.Count; i++)
                {
                    year = years[i];
                    if (year > 0)
                    {
                        // Years after absMaxTime's local year are skipped. For example, with
                        // absMaxTime in local month 8, months 9 to 12 of that year are skipped
                        // below, while earlier years are searched whole.
                        if ((absMaxTime != null) && (year > absMaxTime.Value.ToLocalTime().Year))
                        {
                            continue;
                        }

                        if (Environment.TickCount - startTickCount > 90000)
                        {
                            throw new System.Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                        }

                        var months = GetArchiveMonths(conParams, year, ref getRequest, ref getResponse, ref responseStream);
                        if ((months != null) && (months.Count > 0))
                        {
                            months.Reverse();
                            int month = -1;
                            for (int j = 0; j < months.Count; j++)
                            {
                                var monthInRange = true;
                                if (monthInRange)
                                {
                                    month = months[j];
                                    if ((absMaxTime != null) && (year == absMaxTime.Value.ToLocalTime().Year) && (month > absMaxTime.Value.ToLocalTime().Month))
                                    {
                                        continue;
                                    }

                                    if (Environment.TickCount - startTickCount > 90000)
                                    {
                                        throw new System.Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                                    }

                                    var days = GetArchiveDays_XM30(conParams, year, month, ref getRequest, ref getResponse, ref responseStream);
                                    if ((days != null) && (days.Count > 0))
                                    {
                                        days.Reverse();
                                        int day = -1;
                                        for (int k = 0; k < days.Count; k++)
                                        {
                                            var dayInRange = true;
                                            if (dayInRange)
                                            {
                                                day = days[k];

                                                if ((absMaxTime != null) && (year == absMaxTime.Value.ToLocalTime().Year) && (month == absMaxTime.Value.ToLocalTime().Month) && (day > absMaxTime.Value.ToLocalTime().Day))
                                                {
                                                    continue;
                                                }

                                                if (Environment.TickCount - startTickCount > 90000)
                                                {
                                                    throw new System.Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                                                }

                                                var hours = GetArchiveHours_XM30(conParams, year, month, day, ref getRequest, ref getResponse, ref responseStream);
                                                if ((hours != null) && (hours.Count > 0))
                                                {
                                                    hours.Reverse();
                                                    int hour = -1;
                                                    for (int l = 0; l < hours.Count; l++)
                                                    {
                                                        var hourInRange = true;
                                                        if (hourInRange)
                                                        {
                                                            hour = hours[l];

                                                            // Pruning again stops at the hour, so the returned
                                                            // minute can lie later within absMaxTime's hour than
                                                            // absMaxTime itself.
                                                            if ((absMaxTime != null) && (year == absMaxTime.Value.ToLocalTime().Year) && (month == absMaxTime.Value.ToLocalTime().Month) && (day == absMaxTime.Value.ToLocalTime().Day) && (hour > absMaxTime.Value.ToLocalTime().Hour))
                                                            {
                                                                continue;
                                                            }

                                                            if (Environment.TickCount - startTickCount > 90000)
                                                            {
                                                                throw new System.Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                                                            }

                                                            var minutes = GetArchiveMinutes_XM30(conParams, year, month, day, hour, chNum, ref getRequest, ref getResponse, ref responseStream);
                                                            if ((minutes != null) && (minutes.Count > 0))
                                                            {
                                                                minutes.Reverse();
                                                                int minute = -1;
                                                                for (int m = 0; m < minutes.Count; m++)
                                                                {
                                                                    var minuteInRange = true;
                                                                    if (minuteInRange)
                                                                    {
                                                                        minute = minutes[m];
                                                                        // The last listed minute of the latest qualifying
                                                                        // hour is returned, and the value is that minute's
                                                                        // start.
                                                                        var startTime = new DateTime(year, month, day, hour, minute, 0, DateTimeKind.Local);
                                                                        return startTime.ToUniversalTime();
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

            if (getResponse != null)
            {
                getResponse.Close();
            }
        }
        catch (System.Threading.ThreadAbortException ex)
        {
            Logger.Log(ex.Message + " get max fragments pinetron XM30");
        }
        catch (Exception ex)
        {
            Logger.Log(ex.Message + " get max fragments pinetron XM30");
        }
        finally
        {
            if (getResponse != null)
            {
                getResponse.Close();
            }
        }

        return null;
    }

    /// <summary>
    /// Lists one five-minute ArchiveFragment per recorded minute between startTime and endTime for
    /// the channel, in page order. It returns an empty list when nothing matches or when endTime's
    /// year is before startTime's. It returns null on timeout or any failure, so callers can tell
    /// "no recordings" from an error.
    /// </summary>
    public static List<ArchiveFragment> GetArchiveFragments_XM30(ConnectionParameters conParams, DateTime startTime, DateTime endTime)
    {
        var chNum = conParams.ChannelNum;
        if (conParams.IsMultiChannelServer)
        {
            chNum--;
            if (chNum < 0)
            {
                chNum = 0;
            }
        }

        var startTickCount = Environment.TickCount;

        var result = new List<ArchiveFragment>();
        HttpWebRequest getRequest = null;
        HttpWebResponse getResponse = null;
        Stream responseStream = null;
        try
        {

            // Both bounds are made local once, so their Year, Month, Day, Hour and Minute fields
            // can be compared with the page values.
            startTime = startTime.ToLocalTime();
            endTime = endTime.ToLocalTime();

            var years = GetArchiveYears(conParams, ref getRequest, ref getResponse, ref responseStream);
            int year = -1;
            if ((years != null) && (years.Count > 0))
            {
                for (int i = 0; i < years.Count; i++)
                {
                    // year is reset for each entry, so a device year outside startTime.Year to
                    // endTime.Year stays -1 and is skipped without fetching its months.
                    year = -1;
                    for (int y = startTime.Year; y <= endTime.Year; y++)
                    {
                        if (years[i] == y)
                        {
                            year = years[i];
                            break;
                        }
                    }

                    if (year > 0)
                    {
                        if (Environment.TickCount - startTickCount > 90000)
                        {
                            throw new System.Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                        }

                        var months = GetArchiveMonths(conParams, year, ref getRequest, ref getResponse, ref responseStream);
                        if ((months != null) && (months.Count > 0))
                        {
                            int month = -1;
                            for (int j = 0; j < months.Count; j++)
                            {
                                var monthInRange = true;
                                // The bounds only take effect in their own year. A month before
                                // startTime's month in startTime's year, or after endTime's month
                                // in endTime's year, is skipped, and when both bounds share a year
                                // both tests apply. Days and hours below follow the same rule one
                                // level further down.
                                if ((year == startTime.Year) && (months[j] < startTime.Month))
                                {
                                    monthInRange = false;
                                }

                                if ((year == endTime.Year) && (months[j] > endTime.Month))
                                {
                                    monthInRange = false;
                                }

                                if (monthInRange)
                                {
                                    month = months[j];
                                    if (Environment.TickCount - startTickCount > 90000)
                                    {
                                        throw new System.Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                                    }

                                    var days = GetArchiveDays_XM30(conParams, year, month, ref getRequest, ref getResponse, ref responseStream);
                                    if ((days != null) && (days.Count > 0))
                                    {
                                        int day = -1;
                                        for (int k = 0; k < days.Count; k++)
                                        {
                                            var dayInRange = true;
                                            if ((year == startTime.Year) && (month == startTime.Month) && (days[k] < startTime.Day))
                                            {
                                                dayInRange = false;
                                            }

                                            if ((year == endTime.Year) && (month == endTime.Month) && (days[k] > endTime.Day))
                                            {
                                                dayInRange = false;
                                            }

                                            if (dayInRange)
                                            {
                                                day = days[k];

                                                var hours = GetArchiveHours_XM30(conParams, year, month, day, ref getRequest, ref getResponse, ref responseStream);
                                                if ((hours != null) && (hours.Count > 0))
                                                {
                                                    int hour = -1;
                                                    for (int l = 0; l < hours.Count; l++)
                                                    {
                                                        var hourInRange = true;
                                                        if ((year == startTime.Year) && (month == startTime.Month) && (day == startTime.Day) && (hours[l] < startTime.Hour))
                                                        {
                                                            hourInRange = false;
                                                        }

                                                        if ((year == endTime.Year) && (month == endTime.Month) && (day == endTime.Day) && (hours[l] > endTime.Hour))
                                                        {
                                                            hourInRange = false;
                                                        }

                                                        if (hourInRange)
                                                        {
                                                            hour = hours[l];
                                                            if (Environment.TickCount - startTickCount > 90000)
                                                            {
                                                                throw new System.Exception("Поиск длился более 90 секунд. Прерываем поиск.");
                                                            }

                                                            var minutes = GetArchiveMinutes_XM30(conParams, year, month, day, hour, chNum, ref getRequest, ref getResponse, ref responseStream);
                                                            if ((minutes != null) && (minutes.Count > 0))
                                                            {
                                                                int minute = -1;
                                                                for (int m = 0; m < minutes.Count; m++)
                                                                {
                                                                    var minuteInRange = true;
                                                                    // Minute bounds apply only in the exact start hour
                                                                    // or end hour. For example, a start of 10:58 and an
                                                                    // end of 11:03 on one day keep minutes 58 and 59 of
                                                                    // hour 10 and minutes 0 to 3 of hour 11.
                                                                    if ((year == startTime.Year) && (month == startTime.Month) && (day == startTime.Day) && (hour == startTime.Hour) && (minutes[m] < startTime.Minute))
                                                                    {
                                                                        minuteInRange = false;
                                                                    }

                                                                    if ((year == endTime.Year) && (month == endTime.Month) && (day == endTime.Day) && (hour == endTime.Hour) && (minutes[m] > endTime.Minute))
                                                                    {
                                                                        minuteInRange = false;
                                                                    }

                                                                    if (minuteInRange)
                                                                    {
                                                                        minute = minutes[m];
                                                                        // Each listed minute becomes a fragment running five
                                                                        // minutes from its start. A minute at 11:03
                                                                        // therefore ends at 11:08, past endTime, and
                                                                        // fragments for minutes 0 and 1 overlap because
                                                                        // nothing merges them.
                                                                        var fragmentStart = new DateTime(year, month, day, hour, minute, 0, DateTimeKind.Local);
                                                                        result.Add(new ArchiveFragment(fragmentStart.ToUniversalTime(), fragmentStart.AddMinutes(5d).ToUniversalTime()));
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

            if (getResponse != null)
            {
                getResponse.Close();
            }
        }
        catch (System.Threading.ThreadAbortException ex)
        {
            Logger.Log(ex.Message + " get fragments pinetron XM30");

            // Any failure, including the timeout exception, throws away the fragments collected so
            // far.
            return null;
        }
        catch (Exception ex)
        {
            Logger.Log(ex.Message + " get fragments pinetron XM30");

            return null;
        }
        finally
        {
            if (getResponse != null)
            {
                getResponse.Close();
            }
        }

        return result;
    }

    /// <summary>
    /// Fetches the month's search page and returns each day whose block has a line reporting
    /// existing video. Lines are uppercased before matching, so tags and the Video: Exist marker
    /// match in any case. Scanning starts at index 3 and ignores the final line, so a page needs
    /// more than 3 lines and its first lines are never read as tags.
    /// </summary>
    protected static List<int> GetArchiveDays_XM30(ConnectionParameters conParams, int year, int month, ref HttpWebRequest getRequest, ref HttpWebResponse getResponse, ref Stream responseStream)
    {
        var result = new List<int>();

        var cred = new NetworkCredential(conParams.Login, conParams.Password);

        // Address is inserted as the host part exactly as given. The credentials are not put in
        // the URL; they go separately to GetLines.
        var url = string.Format("http://{0}{1}", conParams.Address, "/search.cgi?year=" + year.ToString() + "&month=" + month.ToString());
        var recvResult = CameraHttpClient3.GetLines(cred, url);
        if ((recvResult != null) && (recvResult.Length > 3))
        {
            int day = -1;

            for (int i = 3; i < recvResult.Length - 1; i++)
            {
                // A line containing <Day opens a day block, and its number is the text between
                // that tag and the last > on the line; for example, <Day12> gives 12. Only values
                // from 1 to 31 are accepted; otherwise day stays -1 and the block's lines are
                // ignored.
                if (recvResult[i].ToUpperInvariant().Contains("<Day".ToUpperInvariant()))
                {
                    day = -1;
                    var tempIndex = recvResult[i].ToUpperInvariant().IndexOf("<Day".ToUpperInvariant());
                    if (tempIndex >= 0)
                    {
                        var tempIndex2 = recvResult[i].ToUpperInvariant().LastIndexOf(">".ToUpperInvariant());
                        if (tempIndex2 > tempIndex + "<Day".ToUpperInvariant().Length)
                        {
                            int tempNum = -1;
                            if (int.TryParse(recvResult[i].ToUpperInvariant().Substring(tempIndex + "<Day".ToUpperInvariant().Length, tempIndex2 - (tempIndex + "<Day".ToUpperInvariant().Length)), out tempNum))
                            {
                                if ((tempNum > 0) && (tempNum < 32))
                                {
                                    day = tempNum;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // </Day does not contain <Day, so closing tags reach this branch and end the
                    // block, which stops later Video lines from being counted for it.
                    if (recvResult[i].ToUpperInvariant().Contains("</Day".ToUpperInvariant()))
                    {
                        day = -1;
                    }
                    else
                    {
                        if (day > 0)
                        {
                            var tempIndex3 = -1;
                            // A day is added once per matching line, so a block with two Video:
                            // Exist lines lists that day twice.
                            if (recvResult[i].ToUpperInvariant().Contains("Video: Exist".ToUpperInvariant()))
                            {
                                result.Add(day);
                            }
                        }
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Uses the same parsing scheme on one day's page: hour blocks come from &lt;Hour tags and are
    /// kept when a line inside reports existing video. The page must have more than 5 lines, and
    /// scanning starts at index 4.
    /// </summary>
    private static List<int> GetArchiveHours_XM30(ConnectionParameters conParams, int year, int month, int day, ref HttpWebRequest getRequest, ref HttpWebResponse getResponse, ref Stream responseStream)
    {
        var result = new List<int>();

        var cred = new NetworkCredential(conParams.Login, conParams.Password);

        var url = string.Format("http://{0}{1}", conParams.Address, "/search.cgi?year=" + year.ToString() + "&month=" + month.ToString() + "&day=" + day.ToString());
        var recvResult = CameraHttpClient3.GetLines(cred, url);
        if ((recvResult != null) && (recvResult.Length > 5))
        {
            int hour = -1;

            for (int i = 4; i < recvResult.Length - 1; i++)
            {
                if (recvResult[i].ToUpperInvariant().Contains("<Hour".ToUpperInvariant()))
                {
                    hour = -1;
                    var tempIndex = recvResult[i].ToUpperInvariant().IndexOf("<Hour".ToUpperInvariant());
                    if (tempIndex >= 0)
                    {
                        var tempIndex2 = recvResult[i].ToUpperInvariant().LastIndexOf(">".ToUpperInvariant());
                        if (tempIndex2 > tempIndex + "<Hour".ToUpperInvariant().Length)
                        {
                            int tempNum = -1;
                            if (int.TryParse(recvResult[i].ToUpperInvariant().Substring(tempIndex + "<Hour".ToUpperInvariant().Length, tempIndex2 - (tempIndex + "<Hour".ToUpperInvariant().Length)), out tempNum))
                            {
                                // 0 is a valid hour, so this level uses -1 as the value for "no
                                // block" and tests hour >= 0 below. For example, <Hour07> parses
                                // to 7, because TryParse accepts leading zeros.
                                if ((tempNum >= 0) && (tempNum < 24))
                                {
                                    hour = tempNum;
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (recvResult[i].ToUpperInvariant().Contains("</Hour".ToUpperInvariant()))
                    {
                        hour = -1;
                    }
                    else
                    {
                        if (hour >= 0)
                        {
                            if (recvResult[i].ToUpperInvariant().Contains("Video: Exist".ToUpperInvariant()))
                            {
                                result.Add(hour);
                            }
                        }
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Reads one hour's page as entries that each begin with a Time: line, and keeps each minute
    /// whose VideoMask has bit chNum set. A minute stays current until the next Time: line, since
    /// no closing tag resets it, and every VideoMask line seen while it is current is tested.
    /// </summary>
    private static List<int> GetArchiveMinutes_XM30(ConnectionParameters conParams, int year, int month, int day, int hour, int chNum, ref HttpWebRequest getRequest, ref HttpWebResponse getResponse, ref Stream responseStream)
    {
        var result = new List<int>();

        var cred = new NetworkCredential(conParams.Login, conParams.Password);

        var url = string.Format("http://{0}{1}", conParams.Address, "/search.cgi?year=" + year.ToString() + "&month=" + month.ToString() + "&day=" + day.ToString() + "&hour=" + hour.ToString());
        var recvResult = CameraHttpClient3.GetLines(cred, url);
        if ((recvResult != null) && (recvResult.Length > 5))
        {
            int minute = -1;

            for (int i = 4; i < recvResult.Length - 1; i++)
            {
                if (recvResult[i].ToUpperInvariant().Contains("Time:".ToUpperInvariant()))
                {
                    minute = -1;
                    var tempIndex = recvResult[i].ToUpperInvariant().IndexOf("Time:".ToUpperInvariant());
                    if (tempIndex >= 0)
                    {
                        // The minute is the text between Time: and the last colon on the line; for
                        // example, Time:15:00 gives 15. A line whose only colon is the one in
                        // Time: leaves minute at -1, and TryParse accepts whitespace around the
                        // number.
                        var tempIndex2 = recvResult[i].ToUpperInvariant().LastIndexOf(":".ToUpperInvariant());
                        if (tempIndex2 > tempIndex + "Time:".ToUpperInvariant().Length)
                        {
                            int tempNum = -1;
                            if (int.TryParse(recvResult[i].ToUpperInvariant().Substring(tempIndex + "Time:".ToUpperInvariant().Length, tempIndex2 - (tempIndex + "Time:".ToUpperInvariant().Length)), out tempNum))
                            {
                                if ((tempNum >= 0) && (tempNum < 60))
                                {
                                    minute = tempNum;
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (minute >= 0)
                    {
                        if (recvResult[i].ToUpperInvariant().Contains("VideoMask:".ToUpperInvariant()))
                        {
                            var tempIndex = recvResult[i].ToUpperInvariant().IndexOf("VideoMask:".ToUpperInvariant());
                            // Everything after VideoMask: is read as a hex number. For example, 5
                            // is binary 101, which includes channel indices 0 and 2. A non-hex
                            // value makes Convert.ToInt32 throw, and the caller's catch then ends
                            // the whole search.
                            var tempStrHexVideoMask = recvResult[i].ToUpperInvariant().Substring(tempIndex + "VideoMask:".ToUpperInvariant().Length);
                            tempStrHexVideoMask = tempStrHexVideoMask.Trim();
                            if (!string.IsNullOrEmpty(tempStrHexVideoMask))
                            {
                                var tempMask = Convert.ToInt32(tempStrHexVideoMask, 16);
                                if (((1 << chNum) & tempMask) != 0)
                                {
                                    result.Add(minute);
                                }
                            }
                        }
                    }
                }
            }
        }

        return result;
    }
}
