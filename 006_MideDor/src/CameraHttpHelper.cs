/*
 * Reads two things from a camera's HTTP interface: a port number taken from the text of /http.asp,
 * and up to three profile names pulled from the lines of a streaming listing. TryGetSpookPort runs
 * its whole request and parse under _lock, so only one such query runs at a time. GetProfileNames
 * fetches lines outside any lock, then rebuilds the shared _presetResNames under _namesLock and
 * hands back a copy.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Text.RegularExpressions;

public static class CameraHttpHelper
{
    /// <summary>
    /// This one static list is shared by every caller. Each GetProfileNames call clears and refills
    /// it under _namesLock, and returns a copy of it.
    /// </summary>
    private static readonly List<string> _presetResNames = new List<string>();
    private static readonly object _lock = new object();
    private static readonly object _namesLock = new object();

    public static bool TryGetSpookPort(NetworkCredential credential, string hostStr, out int port)
    {
        // Stays -1 on every false return, because it is assigned only after a successful parse.
        port = -1;

        try
        {
            lock (_lock)
            {
                var responseString = HttpDeviceHelper.GetTextWithOptions(credential, $"http://{hostStr}/http.asp", false, true, null, "\r\n", false, 15000);
                if (!string.IsNullOrEmpty(responseString))
                {
                    var result = TextParser.GetFieldValue(responseString, "old_spook_port",
                        new[] { '(' }, new[] { ')' });
                    // A value int.Parse cannot read throws into the general catch below, which
                    // logs it and returns false.
                    port = int.Parse(result);
                    return true;
                }
            }
        }
        catch (ThreadInterruptedException)
        {
        }
        catch (ThreadAbortException)
        {
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, string.Empty);
            return false;
        }
        // Reached on an empty response, or after a ThreadInterruptedException, which is not
        // logged.
        return false;
    }

    public static List<string> GetProfileNames(NetworkCredential credential, string url)
    {
        var names = HttpDeviceHelper.GetLines(credential, url, null, false, 15000);
        lock (_namesLock)
        {
            _presetResNames.Clear();
            foreach (var item in names)
            {
                // Checked before each line, so at most three names are kept and any further lines
                // are left unscanned.
                if (_presetResNames.Count>=3)
                {
                    break;
                }
                if (string.IsNullOrEmpty(item)) continue;
                // Takes the word characters after "profilename=": a line holding
                // profilename=H264720P yields H264720P, and a line without it gives an empty
                // match, skipped below.
                var name = Regex.Match(item, @"(?<=profilename=)(\w+)").ToString();
                if (name != "0" && !string.IsNullOrEmpty(name))
                {
                    _presetResNames.Add(name);
                }
            }

            return new List<string>(_presetResNames);
        }
    }
}
