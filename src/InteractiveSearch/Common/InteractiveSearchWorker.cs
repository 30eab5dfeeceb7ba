/*
 * Runs an interactive search over the archive and feeds the base buffer's dataQueue with
 * ArchiveFramePartResult items: each found link, keep-alive states, and a final item flagged
 * finished. The constructor collects the requested channels and opens a motion-object database
 * storage from the archive config's database settings, falling back to defaults. EnqueueNext
 * repeats search passes by moving objects or by frames and passes each page to ProcessFindedLinks.
 * ProcessFindedLinks advances the channel positions, filters by the indexator and stops at the
 * requested object count. With tracker parameters, FindMotionObjectsForTracks pages through moving
 * objects and keeps those near tracker results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Gardalor;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.NewArchive;
using Gardalor.Search;

using CommonTools.DetectionAndTracking;

using InteractiveSearch.Common.CrossCameraTracking;

namespace InteractiveSearch.Common;

/// <summary>
/// Помощник для постепенной работы с данными из архива
/// </summary>
public class InteractiveSearchWorker : BufferHelper<ArchiveFramePartResult>
{
    private readonly AnalyseSystemFactory _analyseSystemFabric;
    private readonly ArchiveSource _archive;
    private readonly List<Guid> _channels;
    private readonly InteractiveSearchParams _searchParams;
    private readonly ArchiveTypes _archiveType;
    /// <summary>
    /// Time of the last queued item, used to space keep-alive messages.
    /// </summary>
    private DateTime _prevSendedMessageTime;
    /// <summary>
    /// Both counters are reset at the start of each EnqueueNext call and compared in
    /// ProcessFindedLinks.
    /// </summary>
    private int _objectCountToFound;
    private int _objectCountFoundAlready;
    private DateTime _lastSearchTime;

    /// <summary>
    /// TimeSpan(days, hours, minutes, seconds, milliseconds): 300 ms between keep-alives.
    /// </summary>
    private static readonly TimeSpan MessageSendKeepAliveDeltaTime = new(0, 0, 0, 0, 300);
    private const int KeepCount = 10;
    private readonly PostgreSqlMotionStorage _moDbStorage;

    public InteractiveSearchWorker(AnalyseSystemFactory analyseSystemFabric, ArchiveSource archive, InteractiveSearchParams searchParams, ArchiveTypes archiveType)
        : base(Guid.Empty, KeepCount, 0x2000)
    {
        if (analyseSystemFabric == null)
        {
            throw new ArgumentNullException(nameof(analyseSystemFabric));
        }
        if (archive == null)
        {
            throw new ArgumentNullException(nameof(archive));
        }
        if (searchParams == null)
        {
            throw new ArgumentNullException(nameof(searchParams));
        }

        _analyseSystemFabric = analyseSystemFabric;
        _archive = archive;
        _channels = new List<Guid>(searchParams.ChannelParams.Count);
        foreach (InteractiveSearchChannelParams par in searchParams.ChannelParams)
        {
            _channels.Add(par.Channel);
        }
        _searchParams = searchParams;
        _archiveType = archiveType;
        _prevSendedMessageTime = DateTime.MinValue;
        // Results queued before any link is found carry the request's start time.
        _lastSearchTime = searchParams.fromTime;

        string config = AppPaths.GetArchiveConfigPath();
        var settings = ArchiveConfig.Deserialize(config, config);

        ArchiveConfig.ArchivePostgreSqlConfig dbSettings;
        // A missing config file result, or one whose database user name is an empty string, falls
        // back to the built-in default settings.
        if (settings is null or { PostgreSqlConfig.User: "" })
        {
            dbSettings = ArchiveConfig.GetDefaultPostgreSqlConfig();
        }
        else
        {
            dbSettings = settings.PostgreSqlConfig;
        }

        // The host, port and credentials are reused, but the target is the modb database.
        var s = ArchiveDatabaseConfig.CreateModbConfig(dbSettings.Ip, dbSettings.Port, dbSettings.User, dbSettings.Password);

        _moDbStorage = new PostgreSqlMotionStorage(s, _archive);
    }

    /// <summary>
    /// Найти объекты в интерактивном поиске
    /// </summary>
    /// <returns>Количество найденных объектов на последнем шаге</returns>
    protected override int EnqueueNext()
    {
        try
        {
            List<FramePartLink>? links = null;

            // The total target is read before the loop overwrites objectsNum with the per-pass
            // count.
            _objectCountToFound = _searchParams.objectsNum;
            _objectCountFoundAlready = 0;

            RetryBackoff spf = new(_searchParams);

            // Эта переменная нужна лишь для проверки того, что мы рассмотрели нижнюю границу интервала
            bool searchWithInclusiveBorders = false;

            // Если включен индексатор, то нужно его подготовить
            if (SearchHelpers.HasIndexatorParams(_searchParams))
            {
                // The indexator is prepared once, before any pass.
                SearchHelpers.PrepareIndexatorSearch(_searchParams.IndexatorParams, _analyseSystemFabric.CreateIndexator());
            }

            // Пока разрешено производить поиск
            while (!searchWithInclusiveBorders)
            {
                // Обновить количество объектов
                _searchParams.objectsNum = spf.GetCurrentCount();

                int foundCount = 0;
                // Any other FramePartType leaves foundCount at 0 and links unchanged, so a first
                // pass ends at the null check below.
                switch (_searchParams.FramePartType)
                {
                    case FramePartType.MovingObject:
                        foundCount = FindMotionObjects(_channels, _searchParams, out links);
                        break;
                    case FramePartType.Frame:
                        foundCount = _archive.FindFramesInArchive(_channels, _searchParams, _archiveType, ref links);
                        break;
                }

                // A search that produced no list ends the run with a finished item.
                if (links == null)
                {
                    dataQueue.Enqueue(new ArchiveFramePartResult(null, _lastSearchTime, true));
                    return -1;
                }

                // The raw found count is used before any filtering. If 50 were asked and 50 came
                // back, another pass follows; if 30 came back, this pass is the last one.
                searchWithInclusiveBorders = spf.CountDiffersFrom(foundCount);

                // True means the target count was reached, and the finished item is already
                // queued.
                if (ProcessFindedLinks(ref links))
                {
                    return -1;
                }

                // The count is checked after the indexator filter may have replaced links, so a
                // page fully filtered out counts as a failure.
                if (links.Count == 0)
                {
                    spf.RegisterFailure();
                }
                else
                {
                    spf.Reset();
                }

                // Termination is checked only between passes, after the current page has been
                // queued.
                if (Terminated)
                {
                    dataQueue.Enqueue(new ArchiveFramePartResult(null, _lastSearchTime, true));
                    return -1;
                }

                // Keep-alives go out at most once per 300 ms. Queued links also refresh the timer,
                // so a steady flow of results suppresses them.
                if (DateTime.Now > _prevSendedMessageTime + MessageSendKeepAliveDeltaTime)
                {
                    // Передаем сообщение об отсылке данных
                    dataQueue.Enqueue(new ArchiveFramePartResult(null, _lastSearchTime, false));
                    _prevSendedMessageTime = DateTime.Now;
                }
            }

            // Сигнализируем об окончании накопления данных
            dataQueue.Enqueue(new ArchiveFramePartResult(null, _lastSearchTime, true));
            return -1;
        }
        catch (Exception ex)
        {
            // The finished item is queued before logging, so the reader still sees the search end.
            dataQueue.Enqueue(new ArchiveFramePartResult(null, _lastSearchTime, true));
            ErrorLogger.LogError(ex, "");
            return -1;
        }
    }

    #region EnqueueNext Routine

    /// <summary>
    /// Найти объекты во всех каналах
    /// </summary>
    /// <param name="channels">Каналы</param>
    /// <param name="searchParams">Параметры поиска</param>
    /// <param name="links">Найденные объекты</param>
    /// <returns>Количество найденных объектов</returns>
    private int FindMotionObjects(
        List<Guid> channels,
        InteractiveSearchParams searchParams,
        out List<FramePartLink>? links)
    {
        // Without tracker parameters the database query result is returned as is. With them, the
        // archive portion supplies tracker objects that filter the database pages.
        if (searchParams.TrackerSearchParams == null)
        {
            return _moDbStorage.GetInteractiveSearchResult(channels, searchParams, out links);
        }

        _archive.GetPortion(channels, searchParams, _archiveType, out List<FramePartLink>? trackerObjects);
        links = FindMotionObjectsForTracks(channels, searchParams, trackerObjects);
        return links.Count;
    }

    /// <summary>
    /// Запуск поиска объектов
    /// </summary>
    /// <param name="channels">Каналы</param>
    /// <param name="searchParams">Параметры поиска</param>
    /// <param name="trackerObjects">Треки объекта</param>
    /// <returns></returns>
    private List<FramePartLink> FindMotionObjectsForTracks(
        List<Guid> channels,
        InteractiveSearchParams searchParams,
        List<FramePartLink> trackerObjects)
    {
        // The first channel's parameters and fromTime are saved because the paging loop overwrites
        // them, and they are restored before returning.
        InteractiveSearchChannelParams currentSearchParams = searchParams.ChannelParams[0];
        DateTime originalFromTime = searchParams.fromTime;

        List<FramePartLink> result = new(trackerObjects.Count);
        // An empty tracker set returns at once, without querying the database.
        if (trackerObjects.Count == 0)
        {
            // Поиск по первому каналу не дал ни одного объекта
            return result;
        }

        // Максимальный таймстемп объектов, найдённых с помощью трекера
        DateTime minTrackTimestamp = trackerObjects.Max(obj => obj.timestmp);
        DateTime prevTimestamp = DateTime.MinValue;

        // Paging stops when the last page reaches the latest tracker timestamp or when enough
        // objects are collected. Each page is added whole, so the result can exceed objectsNum.
        while (minTrackTimestamp > prevTimestamp && result.Count < searchParams.objectsNum)
        {
            List<FramePartLink> movingObjects;

            // Поиск объектов движения
            _moDbStorage.GetInteractiveSearchResult(channels, searchParams, out movingObjects);
            if (movingObjects.Count == 0)
            {
                // Объекты больше не найдены
                break;
            }

            DateTime pageMaxTimestamp = movingObjects.Max(obj => obj.timestmp);
            // A page that does not move forward in time would repeat the same query forever.
            if (pageMaxTimestamp <= prevTimestamp)
            {
                // Страница не продвинулась по времени
                break;
            }

            // Suppose the first page ends at 10:00:05. The next query starts from 10:00:05, and
            // the filter below keeps only objects strictly after the previous page's end, so
            // objects already taken are not added again.
            DateTime pageFromTimestamp = prevTimestamp;
            prevTimestamp = pageMaxTimestamp;

            //поиск заново с временем последнего найденного объекта
            searchParams.ChannelParams[0] = new InteractiveSearchChannelParams
            {
                Channel = currentSearchParams.Channel,
                FromTime = prevTimestamp,
                StartObject = currentSearchParams.StartObject,
                ToTime = currentSearchParams.ToTime
            };
            searchParams.fromTime = prevTimestamp;

            // Only moving objects that FilterLinksByProximity matches against the tracker objects
            // are kept.
            result.AddRange(SearchHelpers.FilterLinksByProximity(movingObjects.Where(obj => obj.timestmp > pageFromTimestamp).ToList(), trackerObjects));
        }

        // Restoring the parameters lets later passes and ProcessFindedLinks work from the caller's
        // own position rather than from the paging position.
        searchParams.ChannelParams[0] = currentSearchParams;
        searchParams.fromTime = originalFromTime;
        return result;
    }

    /// <summary>
    /// Возвращает true, если наступило одно из условий выхода
    /// </summary>
    private bool ProcessFindedLinks(ref List<FramePartLink> links)
    {
        // Сохранить информацию об использованных ссылках
        foreach (FramePartLink link in links)
        {
            // Each link updates the matching channel's search parameters, so the next pass
            // continues past it.
            SearchHelpers.UpdateChannelFromLink(link, _searchParams.ChannelParams);
        }

        // Запомнить время последнего найденного объекта
        if (links.Count > 0)
        {
            // The time comes from the last link in the list before indexator filtering.
            _lastSearchTime = links[links.Count - 1].timestmp;
        }

        // Проверка на включен ли индексатор
        if (SearchHelpers.HasIndexatorParams(_searchParams))
        {
            // Фильтруем результаты поиска по параметрам индексатора
            links = SearchHelpers.FilterByColorDistance(links, _searchParams.IndexatorParams);
        }

        // Links are queued one by one. Suppose the target is 10: the tenth queued link is followed
        // by a finished item, and the method returns true.
        for (int i = 0; i < links.Count; i++)
        {
            FramePartLink link = links[i];
            // The counter spans all passes of the current EnqueueNext call.
            _objectCountFoundAlready++;

            // ВНИМАНИЕ! Здесь ограничение на максимально возможное количество объектов.
            dataQueue.Enqueue(new ArchiveFramePartResult(link, _lastSearchTime, false));

            if (_objectCountFoundAlready >= _objectCountToFound)
            {
                dataQueue.Enqueue(new ArchiveFramePartResult(null, _lastSearchTime, true));
                return true;
            }

            // Refreshing the timer here delays the next keep-alive while results keep arriving.
            _prevSendedMessageTime = DateTime.Now;
        }

        return false;
    }
    #endregion
}
