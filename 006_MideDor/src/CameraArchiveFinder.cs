/*
 * Lists the recorded files on a camera that fall in a UTC time range, driving the camera's
 * file-search RPCs through CameraRpcClient. A search logs in, loads the camera's time zone once
 * per instance, creates a finder object and starts a query in camera-local time. It then pages
 * through results until they reach the requested end, converting each file's times back to UTC.
 * Every RPC takes a fresh id from a counter shared by all calls on the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Basic.Device.Storage.Archive;
using HttpRequestSender = CgiWebClient;
using FindFileParams = MediaFileFindParams;

internal class CameraArchiveFinder
{
    private readonly CameraRpcClient _rpcClient;
    private TimeZoneInfo _cameraTimeZone;
    private bool _isTimeZoneLoaded;
    /// <summary>
    /// Pre-incremented before use, so the first RPC of an instance has id 2; it is never reset
    /// between searches.
    /// </summary>
    private int _requestId = 1;

    public CameraArchiveFinder(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
    {
        HttpRequestSender sender = new CgiWebClient();
        _rpcClient = new CameraRpcClient(conParams, sender);
    }

    /// <summary>
    /// Logs in on every call and logs out in the finally block once login has succeeded.
    /// </summary>
    public List<ArchiveFragmentWithMediaPathAndPort> GetArchiveFragments(DateTime startUtc, DateTime endUtc)
    {
        _rpcClient.EnsureLoggedIn();
        try
        {
            LoadCameraTimeZone();
            LongResultResponse finder = CreateMediaFileFinder();
            // ConvertTimeFromUtc rejects a DateTime of Kind Local, so callers pass UTC or
            // Unspecified values; with a +03:00 camera offset, 10:00 UTC becomes 13:00.
            DateTime localStart = TimeZoneInfo.ConvertTimeFromUtc(startUtc, _cameraTimeZone);
            DateTime localEnd = TimeZoneInfo.ConvertTimeFromUtc(endUtc, _cameraTimeZone);
            // finder.Result is the camera-side id of the finder, which both the search and the
            // paging calls address through ObjectId.
            bool found = StartFileSearch(finder.Result, localStart, localEnd);
            if (!found)
            {
                Logger.Info(String.Format("No archive fragments found from {0} to {1}", startUtc, endUtc));
                return new List<ArchiveFragmentWithMediaPathAndPort>();
            }
            List<ArchiveFragmentWithMediaPathAndPort> fragments = CollectFragments(finder.Result, localEnd);
            return fragments;
        }
        finally
        {
            _rpcClient.Logout();
        }
    }

    /// <summary>
    /// Pages through results, up to 1000 files per request, until a page has no file list or its
    /// latest end time reaches localEnd; with localEnd 18:00, a page ending at 12:00 triggers
    /// another request and one ending at 18:00 stops the loop.
    /// </summary>
    private List<ArchiveFragmentWithMediaPathAndPort> CollectFragments(long finderId, DateTime localEnd)
    {
        DateTime lastEnd;
        List<ArchiveFragmentWithMediaPathAndPort> fragments = new List<ArchiveFragmentWithMediaPathAndPort>();
        do
        {
            ExecutionResponse response = FindNextFiles(finderId);
            if (response.Params?.Infos == null)
            {
                break;
            }
            foreach (MediaFileInfo2 file in response.Params.Infos)
            {
                // File times come back in camera time and are turned into UTC with the same zone
                // that built the query.
                DateTime start = TimeZoneInfo.ConvertTimeToUtc(file.StartTime.DateTime, _cameraTimeZone);
                DateTime end = TimeZoneInfo.ConvertTimeToUtc(file.EndTime.DateTime, _cameraTimeZone);
                ArchiveFragmentWithMediaPathAndPort fragment = new ArchiveFragmentWithMediaPathAndPort(start, end, file.FilePath, 554);
                fragments.Add(fragment);
            }
            // Max reads the unconverted times, so the loop test compares camera-local values
            // against localEnd.
            lastEnd = response.Params.Infos.Max((MediaFileInfo2 info) => info.EndTime.DateTime);
        } while (lastEnd < localEnd);
        return fragments;
    }

    private LongResultResponse CreateMediaFileFinder()
    {
        RpcCall call = new RpcCall { Method = "mediaFileFind.factory.create" };
        call.Id = ++_requestId;
        LongResultResponse response = _rpcClient.Invoke<LongResultResponse>(call);
        return response;
    }

    private ExecutionResponse FindNextFiles(long finderId)
    {
        ObjectReference call = new ObjectReference
        {
            Method = "mediaFileFind.findNextFile",
            Params = new FindNextParams { Count = 1000L }
        };
        call.Id = ++_requestId;
        call.ObjectId = finderId;
        ExecutionResponse response = _rpcClient.Invoke<ExecutionResponse>(call);
        return response;
    }

    private bool StartFileSearch(long finderId, DateTime localStart, DateTime localEnd)
    {
        MediaFileQuery query = new MediaFileQuery
        {
            Channel = 0L,
            Dirs = new[] { "/mnt/sd" },
            Types = new[] { "dav" },
            Order = "Ascent",
            Redundant = "Exclusion",
            Flags = new[] { "Timing", "Event", "Event", "Manual" },
            QueryType = "web",
            StartTime = localStart.ToString("yyyy-MM-dd HH:mm:ss"),
            EndTime = localEnd.ToString("yyyy-MM-dd HH:mm:ss")
        };
        FindFileParams findParams = new FindFileParams { Condition = query };
        ObjectReference call = new ObjectReference
        {
            Method = "mediaFileFind.findFile",
            Params = findParams
        };
        call.Id = ++_requestId;
        call.ObjectId = finderId;
        BooleanResponse response = _rpcClient.Invoke<BooleanResponse>(call);
        return response.Result;
    }

    private void LoadCameraTimeZone()
    {
        // A failed config reply sets the flag too, so the local-time fallback is kept and never
        // retried.
        if (_isTimeZoneLoaded)
        {
            return;
        }
        RpcCall call = new RpcCall
        {
            Method = "configManager.getConfig",
            Params = new ConfigQuery { Name = "NTP" }
        };
        call.Id = ++_requestId;
        RpcRequest response = _rpcClient.Invoke<RpcRequest>(call);
        if (!response.Result)
        {
            Logger.LogError("Incorrect config response from the camera, local time will be used");
            _cameraTimeZone = TimeZoneInfo.Local;
            _isTimeZoneLoaded = true;
            return;
        }
        // The zone index from the camera selects an entry in the offset table; an index outside
        // the table throws here before the flag is set.
        TimeSpan offset = TimeZoneOffsets.UtcOffsets[response.Params.table.TimeZone];
        // This CreateCustomTimeZone overload creates a zone without adjustment rules, so the same
        // offset applies all year with no daylight saving shift.
        _cameraTimeZone = TimeZoneInfo.CreateCustomTimeZone("404452C5-E101-43E4-8104-5179F1040938", offset, string.Empty, string.Empty);
        _isTimeZoneLoaded = true;
    }
}
