/*
 * Builds the list of recorded archive fragments for one NVR channel. ReadArchiveFragments checks
 * the connection, then asks the device for a per-minute recording bitmap one calendar day at a
 * time through QueryDayRecords. It decodes each day with ParseFragments and joins the results.
 * Fragment bounds follow the device's minute grid, are converted to UTC and are not clipped to the
 * requested times. An unreachable device gives an empty list, while errors, thread abort and
 * interrupt give null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text;
using System.Net;
using System.Threading;

using Gardalor.IpDevices;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

using Basic.Exceptions;
using Basic.Parsing.TransportLevel.Custom;
using Basic.Data;
using Basic.Queues;

/// <summary>
/// Читает список архива из NVR
/// </summary>
public class NvrArchiveQuery : NvrArchiveBase
{
    /// <summary>
    /// Each hex symbol of a day bitmap covers this many minutes, one minute per bit.
    /// </summary>
    private const int MinutesPerSymbol = 4;

    public NvrArchiveQuery(NetworkCredential networkCredential, string address, int channelNum)
        : base(networkCredential, address, channelNum) { }

    /// <summary>
    /// Получить список фрагментов на указанный интервал
    /// </summary>
    /// <param name="startTime">Время начала интервала</param>
    /// <param name="endTime">Время окончания интервала</param>
    public List<ArchiveFragment> ReadArchiveFragments(DateTime startTime, DateTime endTime)
    {
        try
        {
            List<ArchiveFragment> archiveFragmentList = new List<ArchiveFragment>();
            if (!CheckConnection())
            {
                Logger.Warn("5A910CB3-4B52-4560-8E04-ED0DD4C973DE");
                return archiveFragmentList;
            }

            // Days are counted by date only, and both end days are included: a start late on one
            // day and an end early two days later give dayCount 2 and three queries. Because of
            // Math.Abs, a reversed interval still walks forward from the start day.
            int dayCount = (int)Math.Abs((endTime.Date - startTime.Date).TotalDays);
            DateTime startDay = new DateTime(startTime.Year, startTime.Month, startTime.Day);
            for (int i = 0; i <= dayCount; i++)
            {
                DateTime currDay = startDay.AddDays(i);
                string answer = QueryDayRecords(currDay);
                if (string.IsNullOrEmpty(answer))
                    continue;

                List<ArchiveFragment> currFragments = ParseFragments(answer, currDay);
                // A null list means the day failed to parse, so that day is skipped and the other
                // days are kept.
                if ((currFragments == null) || (answer.Length <= 0))
                    continue;

                archiveFragmentList = archiveFragmentList.Concat(currFragments).ToList();
            }

            return archiveFragmentList;
        }
        catch (ThreadAbortException) {
            // Abort and interrupt return null without logging, unlike other errors.
            return null;
        }
        catch (ThreadInterruptedException) {
            return null;
        }
        catch (Exception e)
        {
            Logger.Error(e, "01D4B07C-86F9-4265-9C39-F453879E4236");
            return null;
        }
    }

    /// <summary>
    /// Получить список фрагментов на день
    /// </summary>
    /// <param name="time">Время дня, для которого необходимо получить список фрагментов</param>
    private string QueryDayRecords(DateTime time)
    {
        try
        {
            string uri = string.Format("http://{0}{1}",
                DeviceAddress, "/cgi-bin/power/NetworkBk.cgi");
            // Only the date part of time is sent, so one request covers the whole day.
            string parameters = string.Format(
                "action=query&type=record_min&hdd_num=255&channel={0}&start_time={1:yyyy MM dd}",
                ChannelNumber, time);

            string response = HttpHelper4
                .SendRequest(Credentials,
                    uri, parameters, Encoding.UTF8, RequestTimeout, false);
            if (response != null)
            {
                // Cuts out the text between "min=" and "&channel=N" for this channel. With no
                // match the result is empty, and the caller skips the day.
                string pattern = "(?<=min=).+(?=&channel=" + ChannelNumber.ToString() + ")";
                response = Regex.Match(response, pattern).ToString();
            }

            return response;
        }
        catch (ThreadAbortException) {
            return null;
        }
        catch (ThreadInterruptedException) {
            return null;
        }
        catch (Exception e)
        {
            Logger.Error(e, "379D7DEF-9014-4040-B2AC-3485484F31B5");
            return null;
        }
    }

    /// <summary>
    /// Разобрать строку для получения списка фрагментов
    /// </summary>
    /// <param name="fragmentsString">Строка с фрагментами</param>
    /// <param name="time">Время с которого начинается интервал</param>
    private List<ArchiveFragment> ParseFragments(string fragmentsString, DateTime time)
    {
        try
        {
            List<ArchiveFragment> archiveFragmentList = new List<ArchiveFragment>();
            // Every "0;" pair is removed before decoding, so the remaining characters are read as
            // back-to-back 4-minute symbols.
            fragmentsString = Regex.Replace(fragmentsString.Trim(), "0;", string.Empty);

            DateTime startTime = time;
            DateTime endTime;
            bool hasStarted = false;
            for (int i = 0; i < fragmentsString.Length; i++) //перебираем все символы в строке
            {
                byte currByte = HexCharToByte(fragmentsString.ElementAt(i));
                for (int j = 0; j < 4; j++) //в каждом символе может быть 4 значений: 0, 1, 2 и 3
                {
                    // Bits are read from the least significant up, so bit j of symbol i stands for
                    // minute i*4+j of the day. For "C3": 'C' is 1100, which opens a fragment at
                    // minute 2. '3' is 0011, so bit 2 of symbol 1 is the first unset bit, and the
                    // fragment ends at minute 6.
                    bool IsTrue = Convert.ToBoolean((currByte >> j) & 0b1);
                    // LastPart closes an open fragment on the final bit, so a run that reaches the
                    // end of the string is not lost.
                    bool LastPart = (i == (fragmentsString.Length - 1) && (j == 3));
                    if (IsTrue && !hasStarted)
                    {
                        startTime = time.AddMinutes(i * 4 + j);
                        hasStarted = true;
                    }
                    if ((!IsTrue || LastPart) && hasStarted)
                    {
                        // Closing at symbol 5, bit 2 gives an end of 5*4+2 = 22 minutes, the first
                        // unset bit. A set last bit closes one minute after it, at i*4+4.
                        endTime = time.AddMinutes(i * 4 + j + (IsTrue ? 1 : 0));
                        // The day start comes from a DateTime with no Kind, so ToUniversalTime
                        // treats these times as local.
                        archiveFragmentList.Add(new ArchiveFragment(startTime.ToUniversalTime(), endTime.ToUniversalTime()));
                        hasStarted = false;
                    }
                }
            }

            return archiveFragmentList;
        }
        catch (ThreadAbortException) {
            return null;
        }
        catch (ThreadInterruptedException) {
            return null;
        }
        catch (Exception e)
        {
            Logger.Error(e, "7FAF6C40-18EF-4547-A339-C052F6FE32D2");
            return null;
        }
    }

    /// <summary>
    /// Нехитрый метод, преобразующий char в byte
    /// </summary>
    private static byte HexCharToByte(char c, byte defaultValue = 0b0)
    {
        byte b;
        // A single hex digit parses to 0–15. Any other character logs a warning and becomes
        // defaultValue, counting as four unrecorded minutes while still taking up a symbol slot.
        if (!byte.TryParse(c.ToString(), NumberStyles.HexNumber, null, out b))
        {
            Logger.Warn
                ("Не удалось сконвертировать char в byte", "4F9A33E1-A95D-470D-8DC1-C804D7FD2308");
            b = defaultValue;
        }

        return b;
    }


}
