/*
 * Tracks, for servers that have reserved channels, which channels belong to each server and two
 * health counters, and wraps that tracker in a manager that also keeps the set of servers
 * currently taken into reservation. ReservedChannelsManager.FillMyReservedChannels builds a new
 * ReservedChannelTracker from the channel list, and Initialize fills its four dictionaries with
 * the same server keys. After that, UpdateCounters feeds success or failure results in, and
 * GetFailedServers and GetOverloadedServers read the thresholds back out. Reservation counts as
 * active only while a tracker exists. TryReserve caps reserved servers at the limit last passed to
 * IsReservationActive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Config;

/// <summary>
/// The three dictionaries of per-server state share one key set, because Initialize adds a server
/// to all of them at once. Only the counter methods take _protector.
/// </summary>
public class ReservedChannelTracker
{
    private readonly CommonConfig _config;
    /// <summary>
    /// Thresholds compared with &gt;= in GetFailedServers: two failures in a row are enough for a
    /// fast-reservation server, ten for a slow one.
    /// </summary>
    private const int MAX_ERRORS_COUNT_FOR_SLOW_RESERVATION = 10;
    private const int MAX_ERRORS_COUNT_FOR_FAST_RESERVATION = 2;
    /// <summary>
    /// Compared with the run of consecutive successes kept in _notReservateTimeMap, so eight
    /// successes in a row put a server into GetOverloadedServers.
    /// </summary>
    private const long MAX_NOT_RESERVATED_TIME = 8;

    private readonly Dictionary<Guid, List<Guid>> _reservedServerToChannelsDict = new Dictionary<Guid, List<Guid>>();
    private readonly Dictionary<Guid, SecServer> _serversMap = new Dictionary<Guid, SecServer>();
    private readonly Dictionary<Guid, long> _errorsCountMap = new Dictionary<Guid, long>();
    private readonly Dictionary<Guid, long> _notReservateTimeMap = new Dictionary<Guid, long>();
    private readonly object _protector = new object();

    public ReservedChannelTracker(CommonConfig config)
    {
        _config = config;
    }

    public void Initialize(List<SecChannel> myReservedChannelsDefs)
    {
        try
        {
            if (myReservedChannelsDefs == null || myReservedChannelsDefs.Count < 1)
                return;

            // A channel is kept only if it is enabled and both its ServerId and ReservedServerId
            // bindings are non-empty. It is grouped under its ServerId, not under
            // ReservedServerId.
            foreach (var reservedChannelDef in myReservedChannelsDefs)
            {
                // The inner try logs and skips a single failing channel so the rest of the list is
                // still loaded.
                try
                {
                    Guid serverId = _config.ChannelsBindings[reservedChannelDef.Id].ServerId;
                    if (!reservedChannelDef.IsDisabled &&
                        _config.ChannelsBindings[reservedChannelDef.Id].ReservedServerId != Guid.Empty &&
                        serverId != Guid.Empty)
                    {
                        // The first channel seen for a server creates its entry in all four maps,
                        // with both counters starting at 0.
                        if (!_reservedServerToChannelsDict.ContainsKey(serverId))
                        {
                            _reservedServerToChannelsDict.Add(serverId, new List<Guid>());
                            _serversMap.Add(serverId, _config.GetServer(serverId));
                            _errorsCountMap.Add(serverId, 0);
                            _notReservateTimeMap.Add(serverId, 0);
                        }
                        // A channel id that appears twice in the input is stored only once for its
                        // server.
                        if (!_reservedServerToChannelsDict[serverId].Contains(reservedChannelDef.Id))
                            _reservedServerToChannelsDict[serverId].Add(reservedChannelDef.Id);
                    }
                }
                catch (Exception e)
                {
                    LoggerFactory.LogException(e, "");
                }
            }
        }
        catch (Exception e)
        {
            LoggerFactory.LogException(e, "");
        }
    }

    /// <summary>
    /// Returns the stored list itself, so changes by the caller change the tracker. An unknown id
    /// gets a new empty list.
    /// </summary>
    public List<Guid> GetChannelIds(Guid reservedServerId)
    {
        if (_reservedServerToChannelsDict.ContainsKey(reservedServerId))
            return _reservedServerToChannelsDict[reservedServerId];

        return new List<Guid>();
    }

    public List<SecServer> ReservedServers
    {
        // ToList gives the caller a snapshot of the server objects cached during Initialize.
        get { return _serversMap.Values.ToList(); }
    }

    /// <summary>
    /// Ids that were not loaded by Initialize are ignored. Example: for a tracked server, fail,
    /// fail, succeed leaves errors at 0 and the success run at 1, while succeed, fail leaves errors
    /// at 1 and the run at 0.
    /// </summary>
    public void UpdateCounters(Guid serverId, bool isSuccess)
    {
        lock (_protector)
        {
            if (_errorsCountMap.ContainsKey(serverId))
            {
                if (isSuccess)
                    _errorsCountMap[serverId] = 0;
                else
                    _errorsCountMap[serverId]++;
            }

            if (_notReservateTimeMap.ContainsKey(serverId))
            {
                if (isSuccess)
                    _notReservateTimeMap[serverId]++;
                else
                    _notReservateTimeMap[serverId] = 0;
            }
        }
    }

    public List<Guid> GetFailedServers()
    {
        lock (_protector)
        {
            var result = new List<Guid>();

            foreach (var keyValuePair in _errorsCountMap)
            {
                Guid serverId = keyValuePair.Key;
                // The threshold is looked up through the config on every call, so it follows the
                // current UseFastReservation value rather than the SecServer cached in
                // _serversMap.
                int maxErrorsCount = _config.GetServer(serverId).UseFastReservation ? MAX_ERRORS_COUNT_FOR_FAST_RESERVATION : MAX_ERRORS_COUNT_FOR_SLOW_RESERVATION;
                if (keyValuePair.Value >= maxErrorsCount)
                    result.Add(serverId);
            }

            return result;
        }
    }

    public List<Guid> GetOverloadedServers()
    {
        lock (_protector)
        {
            var result = new List<Guid>();

            foreach (var keyValuePair in _notReservateTimeMap)
                if (keyValuePair.Value >= MAX_NOT_RESERVATED_TIME)
                    result.Add(keyValuePair.Key);

            return result;
        }
    }
}

internal class ReservedChannelsManager
{
    /// <summary>
    /// Null means reservation is inactive. FillMyReservedChannels replaces it and ResetTracker
    /// clears it.
    /// </summary>
    private ReservedChannelTracker _reservedChannels;
    /// <summary>
    /// Stays 0 until IsReservationActive is called, and while it is 0 every TryReserve returns
    /// false.
    /// </summary>
    private int _maxReservedServersCount;
    private readonly IMcLogger _logger;
    private readonly IChannelControl _channelControl;
    private readonly object protector = new object();
    private List<SecChannel> _myAllReservedChannelsDefs = new List<SecChannel>();//Все каналы реализующиеся данным сервером
    private readonly List<SecChannel> _myDisabledReservedChannelsDefs = new List<SecChannel>();
    private List<SecChannel> _myAllReservedChannelsDefsOld = new List<SecChannel>();//Все каналы реализующиеся данным сервером старый список
    private readonly object addedProtector = new object();
    private readonly List<Guid> addedReservedServers = new List<Guid>();//добавленные в резервирование сервера
    private readonly List<SecChannel> _changeReservedChannels = new List<SecChannel>();

    public ReservedChannelsManager(IChannelControl channelControl)
    {
        _channelControl = channelControl;
        _logger = LoggerFactory.GetLogger("Reservation");
    }

    public IEnumerable<SecChannel> MyAllReservedChannelsDefs
    {
        get { return _myAllReservedChannelsDefs; }
    }

    public List<SecChannel> ChangeReservedChannels
    {
        get { return _changeReservedChannels; }
    }

    public int DisabledReservedChannelsCount
    {
        get { return _myDisabledReservedChannelsDefs.Count; }
    }

    public bool HasReservedChannels
    {
        // True once at least one server id has been added through TryReserve. The count is read
        // without taking addedProtector.
        get { return addedReservedServers.Count > 0; }
    }

    public List<SecChannel> MyAllReservedChannelsDefsOld
    {
        get { return _myAllReservedChannelsDefsOld; }
        set { _myAllReservedChannelsDefsOld = value; }
    }

    public bool IsReservationActive(int maxReservedServersCount)
    {
        // Stores the limit that TryReserve uses, and does so before the lock and whatever the
        // result.
        _maxReservedServersCount = maxReservedServersCount;
        lock (protector)
        {
            return _reservedChannels != null;
        }
    }

    public bool IsReserved(Guid serverId)
    {
        lock (addedProtector)
        {
            return addedReservedServers.Contains(serverId);
        }
    }

    /// <summary>
    /// The limit check and the add both run inside the lock, and adding ignores an id already
    /// present; an already reserved id still returns true when under the limit.
    /// </summary>
    public bool TryReserve(Guid serverId)
    {
        lock (addedProtector)
        {
            // The count check comes before the membership check. Example: with a limit of 2 and
            // two ids stored, both a new id and one of the stored ids return false.
            if (addedReservedServers.Count >= _maxReservedServersCount)
            {
                _logger.LogInfo("AddReservedServer failed. MaxReservedServersCount reached.");
                return false;
            }
            if (!addedReservedServers.Contains(serverId))
            {
                addedReservedServers.Add(serverId);
                _logger.LogInfo(string.Format("Reserved server {0} added", serverId));
            }
        }
        return true;
    }

    public void RemoveReservedServer(Guid serverId)
    {
        lock (addedProtector)
        {
            if (addedReservedServers.Contains(serverId))
            {
                addedReservedServers.Remove(serverId);
                _logger.LogInfo(string.Format("Reserved server {0} removed", serverId));
            }
        }
    }

    public void ResetTracker()
    {
        lock (protector)
        {
            _reservedChannels = null;
        }
    }

    public void AddDisabledReserveChannel(SecChannel chDef)
    {
        _myDisabledReservedChannelsDefs.Add(chDef);
    }

    public void RefreshDisabledChannels()
    {
        // Rebuilds the list only from IsDisabled entries of the full list, which drops channels
        // added through AddDisabledReserveChannel that are not disabled members of it.
        _myDisabledReservedChannelsDefs.Clear();
        foreach (var reservedChannelsDef in _myAllReservedChannelsDefs)
        {
            if (reservedChannelsDef.IsDisabled)
                _myDisabledReservedChannelsDefs.Add(reservedChannelsDef);
        }
    }

    public void ClearChangeReservedChannels()
    {
        _changeReservedChannels.Clear();
    }

    public void FillMyReservedChannels(List<SecChannel> myReservedChannelsDefs)
    {
        // The caller's list is kept by reference, so the Clear methods below also empty the
        // caller's list. A null argument becomes an empty list so those Clear calls do not throw.
        _myAllReservedChannelsDefs = myReservedChannelsDefs ?? new List<SecChannel>();
        if (_myAllReservedChannelsDefs != null)
            _logger.LogInfo(string.Format("FillMyReservedChannels count={0}", _myAllReservedChannelsDefs.Count));
        lock (protector)
        {
            // A null or empty list creates no tracker and leaves any existing one in place.
            if (_myAllReservedChannelsDefs != null && _myAllReservedChannelsDefs.Count > 0)
            {
                _reservedChannels = new ReservedChannelTracker(_channelControl.Config);
                _reservedChannels.Initialize(_myAllReservedChannelsDefs);
            }
        }
    }

    public void ClearAllReservedChannels()
    {
        // The tracker copied the channel ids into its own lists, so clearing this list does not
        // change its state.
        _myAllReservedChannelsDefs.Clear();
    }

    public void ClearChangesAndAll()
    {
        _changeReservedChannels.Clear();
        _myAllReservedChannelsDefs.Clear();
    }

    public void ClearDisabledAndAll()
    {
        _myDisabledReservedChannelsDefs.Clear();
        _myAllReservedChannelsDefs.Clear();
    }
}
