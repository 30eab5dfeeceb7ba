/*
 * Opens an archive playback session on the NVR and returns its HTTP stream. StartDownload requests
 * a download from the given start time, reads the fixed-size session header off the stream and
 * keeps the numeric session id in _sessionId. RewindSession sends that id back to the device, so
 * it only works after StartDownload has read a header. Failures are logged and come back as null
 * or false instead of being thrown.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text;
using System.Net;
using System.IO;

/// <summary>
/// Класс для работы с архивом. Создает сессию для архива и скачивает архив
/// </summary>
public class NvrArchiveDownloader : NvrArchiveBase
{
    /// <summary>
    /// Set by ReadSessionHeader and stays null until StartDownload has run.
    /// </summary>
    private string _sessionId;

    public NvrArchiveDownloader(NetworkCredential networkCredential, string address, int channelNum)
        : base(networkCredential, address, channelNum) { }

    /// <summary>
    /// Создает сессию, получает id сессии, скачивает первый фрагмент
    /// </summary>
    public Stream StartDownload(DateTime startTime, bool readSimultaneousPlayBackTcpData)
    {
        try
        {
            string uri = string.Format("http://{0}{1}",
                DeviceAddress, "/cgi-bin/power/NetworkBk.cgi");
            // The device expects the start time in local time, as space-separated year, month,
            // day, hour, minute and second fields.
            string parameters = string.Format(
                "action=download&GetServerTime=1&start_time={0:yyyy MM dd HH mm ss}&num=255&ch={1}",
                startTime.ToLocalTime(), ChannelNumber);

            Stream str = HttpHelper4
                .GetResponseStream(Credentials, uri,
                    parameters, Encoding.UTF8, readSimultaneousPlayBackTcpData);
            // The header bytes are read here, so the caller's frame reader starts after them. A
            // failed read only logs a warning, and the stream is still returned.
            if (!ReadSessionHeader(str))
            {
                Logger.Warn("4C62446D-2ABE-4713-9573-EB50C587042E");
            }

            return str;
        }
        catch (Exception e)
        {
            Logger.Error(e, "D48CE68E-7B3E-4D55-AD7A-046B4DEEFC90");
            return null;
        }
    }

    /// <summary>
    /// Отправить запрос на перемотку на начало сессии.
    /// </summary>
    public bool RewindSession()
    {
        try
        {
            string uri = string.Format("http://{0}{1}",
                DeviceAddress, "/cgi-bin/power/DownloadCtrl.cgi");
            string parameters = string.Format("Session={0}&Action=Rewind",
                _sessionId);

            string ans = HttpHelper4
                .SendRequest(Credentials,
                    uri, parameters, Encoding.UTF8, RequestTimeout, false);
            // Success means the reply contains "OK". A null reply throws inside the try and ends
            // as false.
            return ans.Contains("OK");
        }
        catch (Exception e)
        {
            Logger.Error(e, "065BF924-4408-41DD-9DF7-C46233DDF50A");
            return false;
        }
    }

    /// <summary>
    /// Читает заголовок http-ответа. 
    /// Из заголовка получает id сессии. 
    /// </summary>
    private bool ReadSessionHeader(Stream str)
    {
        try
        {
            // The session header is exactly 23 bytes. The loop repeats because Read may return
            // fewer bytes than asked for. If the stream ends early, the rest of the buffer stays
            // zero.
            byte[] buffer = new byte[23];
            int currBytesRead = 0;
            while (currBytesRead < buffer.Length)
            {
                int read = str.Read(buffer, currBytesRead, buffer.Length - currBytesRead);
                if (read <= 0)
                    break;
                currBytesRead += read;
            }

            _sessionId = Encoding.UTF8.GetString(buffer);
            if (string.IsNullOrEmpty(_sessionId))
                return false;

            // Keeps only the digits after "SESSION-ID:". With no match the id becomes an empty
            // string, but the method still returns true.
            _sessionId = Regex.Match(_sessionId, "(?<=SESSION-ID:)\\d+").ToString();
            Logger.Info(string.Format("Session Id: {0}", _sessionId));

            return true;
        }
        catch (Exception e)
        {
            Logger.Error(e, "7B220A5F-3020-4DD5-9B74-E0AC974DE8B8");
            return false;
        }
    }
}
