/*
 * Builds a single-frame archive request URL for a channel and time on the daemon's HTTP endpoint,
 * fetches it with the caller's authorization, and strips the response header to leave image bytes.
 * The first request for each channel decodes the frame; if either dimension matches the small web
 * size, the frame is fetched once more. A concurrent per-channel set records which channels were
 * checked, so later calls for that channel skip the check for this service's lifetime.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Drawing;
using System.IO;
using System.Text;
using System.Collections.Concurrent;
using Gardalor;

internal class FrameSnapshotService : IService, IFaceImagePreparingService
{
    /// <summary>
    /// Either dimension matching, not both, is enough to trigger the second fetch.
    /// </summary>
    private const int ImageWidthWeb = 240;
    private const int ImageHeightWeb = 180;

    private readonly IDaemonService daemonService;
    /// <summary>
    /// Only key presence matters; the stored value is never read.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, bool> _blackList = new ConcurrentDictionary<Guid, bool>();

    public FrameSnapshotService(IDaemonService daemonService)
    {
        this.daemonService = daemonService;
    }

    public async Task<byte[]> GetPhotoAsync(
        AuthInfo authInfo,
        Guid channelId,
        DateTime bestShotTime)
    {
        var daemonAddress = this.daemonService.GetSettings().GetDaemonAddress("127.0.0.1");
        // The time is formatted as day.month.year with hours, minutes, seconds and milliseconds.
        var url = $"{daemonAddress}/mobile?oneframeonly=true&channelid={channelId}" +
                  "&resolutionX=1920&resolutionY=1280&mode=archive" +
                  $"&starttime={bestShotTime:dd.MM.yyyy HH:mm:ss.fff}" +
                  "&withcontenttype=true";

        var frameData = await this.GetFrameAsync(url, authInfo);

        if (this.IsFrameInBlackList(channelId, frameData))
        {
            frameData = await this.GetFrameAsync(url, authInfo);
        }

        return frameData;
    }

    private async Task<byte[]> GetFrameAsync(string url, AuthInfo authInfo)
    {
        var authContext = new AuthContext();
        RequestAuthorizer.Authorize(authContext, authInfo);

        using (var response = await authContext.GetAsync(url))
        {
            var fullFrameData = await response.Content.ReadAsByteArrayAsync();

            var endOfHeaderDelimetr = Encoding.UTF8.GetBytes("\r\n\r\n");
            // The header is searched only within the first 256 bytes; a delimiter found at index
            // 40 gives headerLength 44, so the payload starts at byte 44.
            var headerLength = FindPatternPosition(fullFrameData, endOfHeaderDelimetr, 0, 256) + endOfHeaderDelimetr.Length;

            var frameData = new byte[fullFrameData.Length - headerLength];
            Buffer.BlockCopy(fullFrameData, headerLength, frameData, 0, frameData.Length);

            return frameData;
        }
    }

    private bool IsFrameInBlackList(Guid channelId, byte[] frameData)
    {
        // TryAdd succeeds only once per channel, so every later call returns false without
        // decoding.
        if (!this._blackList.TryAdd(channelId, true))
        {
            return false;
        }

        using (var memoryStream = new MemoryStream(frameData))
        using (var bitmap = new Bitmap(memoryStream))
        {
            if ((bitmap.Width == ImageWidthWeb) || (bitmap.Height == ImageHeightWeb))
            {
                return true;
            }

            return false;
        }
    }

    private int FindPatternPosition(byte[] arraySource, byte[] arrayPattern, int startIndex, int count)
    {
        if (arraySource == null)
        {
            throw new ArgumentNullException("arraySource");
        }

        if (arrayPattern == null)
        {
            throw new ArgumentNullException("arrayPattern");
        }

        if (count < 0)
        {
            throw new ArgumentOutOfRangeException("count");
        }

        // startIndex equal to the array length passes this check; the loop then runs zero times.
        if ((startIndex < 0) || (startIndex > arraySource.Length))
        {
            throw new ArgumentOutOfRangeException("startIndex");
        }

        // A search window shorter than the pattern can never contain it.
        if (count < arrayPattern.Length)
        {
            return -1;
        }

        // Last start position at which the whole pattern fits in both the window and the array;
        // count 256, start 0, array length 100 and pattern length 4 give 96.
        var lastStartIndex = Math.Min(count + startIndex, arraySource.Length) - arrayPattern.Length;

        for (var jStart = startIndex; jStart <= lastStartIndex; jStart++)
        {
            // go through all positions
            if (this.MatchPattern(arraySource, jStart, arrayPattern) != true)
            {
                continue;
            }

            return jStart;
        }

        return -1;
    }

    /// <summary>
    /// Callers must keep startIndex plus the pattern length within the source array; no bounds are
    /// checked here.
    /// </summary>
    private bool MatchPattern(byte[] arraySource, int startIndex, byte[] arrayPattern)
    {
        // start match process
        for (var i = 0; i < arrayPattern.Length; i++)
        {
            if (arraySource[startIndex + i] != arrayPattern[i])
            {
                return false;
            }
        }

        return true;
    }
}
