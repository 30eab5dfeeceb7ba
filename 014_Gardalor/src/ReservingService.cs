using System;
using System.Collections.Generic;
using System.Linq;

using Gardalor;
using Gardalor.Config;


/// <summary>
/// Сервис резервирования (напрямую не доступен, т.к. подписан на интерфейс IService).
/// Предоставляет сервис резервирования остальным классам, и завпситивает за созданые экземпляры и их уничтожения
/// </summary>
class ReservingService : IService, IServerReserving
{
    readonly ICommonConfigReader _commonConfigReader;
    List<SecChannel> _myAllReservedChannelsDefs = new List<SecChannel>();
    public List<SecChannel> MyAllReservedChannelsDefsOld { get; set; } = new List<SecChannel>();
    /// <summary>
    /// Отключенные резервные каналы для данного сервера
    /// </summary>
    readonly List<SecChannel> _myDisabledReservedChannelsDefs = new List<SecChannel>();
    /// <summary>
    /// Резервные каналы для данного сервера, измененные с момента последней синхронизации с сервером кластера
    /// </summary>
    readonly List<SecChannel> _changeReservedChannels = new List<SecChannel>();
    /// <summary>
    /// Экземпляр объекта для управления резервными серверами
    /// </summary>
    ServerReservationTracker _reservingAgent = null;

    /// <summary>
    /// Объект для блокировки доступа к _reservingAgent при чтении и записи
    /// </summary>
    readonly object _reservedServiceInstanceLock = new object();

    /// <summary>
    /// Максимальное число одновременно резервируемых каналов
    /// </summary>
    int _checkIntervalSec = 0;

    readonly object _activeReservingChannelsLock = new object();

    readonly List<Guid> _activeReservingChannels = new List<Guid>();

    readonly IMcLogger _reservingLogger;

    /// <summary>
    /// Конструктор
    /// </summary>
    public ReservingService(ICommonConfigReader commonConfigReader)
    {
        // Fails at construction so that FillMyReservedChannels can always reach the common config.
        if (commonConfigReader == null) { throw new ArgumentNullException("commonConfigReader"); }
        _commonConfigReader = commonConfigReader;
        _reservingLogger = ErrorLogger.GetLogger("ReservingDispatcher_0");
    }

    /// <summary>
    /// Свойство для замены списка резервных каналов, которые присутствуют на данном сервере
    /// </summary>
    public IEnumerable<SecChannel> MyAllReservedChannelsDefs { get { return _myAllReservedChannelsDefs; } }

    /// <summary>
    /// Свойство, содержащее каналы, измененные с момента последней синхронизации с кластером
    /// </summary>
    public List<SecChannel> ChangeReservedChannels { get { return _changeReservedChannels; } }        

    /// <summary>
    /// Свойство возвращает количество отключенных резервных каналов,
    /// присутствующих на данном сервере
    /// </summary>
    public int DisabledChannelCount
    {
        get { return _myDisabledReservedChannelsDefs.Count; }
    }

    /// <summary>
    /// Свойство возвращает активность резервирования
    /// </summary>
    public bool IsActiveReserving
    {
        // Read without taking _activeReservingChannelsLock, so the result may be stale while
        // another thread starts or stops a channel.
        get { return _activeReservingChannels.Count > 0; }
    }

    public bool IsReservedModeActived
    {
        get { return IsActiveReserving; }
    }


    /// <summary>
    /// Метод задает максимальное число одновременно резервируемых каналов
    /// </summary>
    /// <param name="checkIntervalSec">Максимальное число резервируемых каналов</param>
    /// <returns>true - если объект управления резервными серверами создан; иначе - false</returns>
    public bool IsReservingAvailable(int checkIntervalSec)
    {
        // The argument is stored as the cap on concurrently reserving channels, not as an
        // interval; every call overwrites it before the tracker check.
        _checkIntervalSec = checkIntervalSec;

        lock (_reservedServiceInstanceLock)
        {
            return (_reservingAgent != null);
        }
    }

    /// <summary>
    /// Проверка на то, что сервер находится в процессе резервирования
    /// </summary>
    /// <param name="channelId">ID резервируемого канала</param>
    /// <returns>Результат проверки (true - так есть; иначе - false)</returns>
    public bool IsReserving(Guid channelId)
    {
        lock (_activeReservingChannelsLock)
        {
            return _activeReservingChannels.Contains(channelId);
        }
    }

    /// <summary>
    /// Метод старта резервирования канала сервера
    /// </summary>
    /// <param name="chId">ID канала резервирования</param>
    /// <returns>Результат старта резервирования (true -резервирование началось; иначе - false)</returns>
    public bool StartReserveUnavailableServers(Guid chId)
    {
        // The count is read outside the lock, so two concurrent starts can both pass this check.
        // With a cap of 0 no channel can ever start.
        if (_activeReservingChannels.Count >= _checkIntervalSec)
        {
            _reservingLogger.LogInfo("Не удалось запустить резервирование, достигго максимальное число потоков резервирования");
            return false;
        }

        lock (_activeReservingChannelsLock)
        {
            // A channel already in the list is not added twice but still returns true, so a
            // repeated start counts once against the cap.
            if (!_activeReservingChannels.Contains(chId))
            {
                _activeReservingChannels.Add(chId);
                _reservingLogger.LogInfo(string.Format("Запущен процесс резервирования канала {0}", chId));
            }
        }
        
        // True means the channel is reserving now, whether it was just added or already present.
        return true;
    }

    /// <summary>
    /// Метод остановки резервирования канала сервера
    /// </summary>
    /// <param name="chId">ID канала резервирования</param>
    public void StopReserveAvailableServers(Guid chId)
    {
        lock (_activeReservingChannelsLock)
        {
            // Stopping a channel that was never started changes nothing and logs nothing.
            if (_activeReservingChannels.Contains(chId))
            {
                _activeReservingChannels.Remove(chId);
                _reservingLogger.LogInfo(string.Format("Остановлен процесс резервирования канала {0}", chId));
            }                    
        }
    }

    /// <summary>
    /// Метод обнуления экземпляра резервирующей задачи
    /// </summary>
    public void ResetReservationTracker()
    {
        lock (_reservedServiceInstanceLock)
        {
            _reservingAgent = null;
        }
    }

    /// <summary>
    /// Метод добавления отключенного резервного канала
    /// </summary>
    public void AddDisabledReserveChannel(SecChannel chDef)
    {
        _myDisabledReservedChannelsDefs.Add(chDef);
    }

    /// <summary>
    /// Метод пересчета списка отключенных резервных каналов
    /// </summary>
    public void RebuildDisabledChannels()
    {
        // The disabled list is rebuilt from scratch, so entries added through
        // AddDisabledReserveChannel that are not flagged disabled in the full list are dropped.
        _myDisabledReservedChannelsDefs.Clear();
        foreach (var ch in _myAllReservedChannelsDefs)
        {
            if (ch.IsDisabled)
            {
                _myDisabledReservedChannelsDefs.Add(ch);
            }
        }
    }

    /// <summary>
    /// Метод обнуления списка измененных с момента последней синхронизации с кластером каналов
    /// </summary>
    public void ClearChangedChannels()
    {
        _changeReservedChannels.Clear();
    }

    /// <summary>
    /// Метод резервирует каналы, определенные в качестве резервных на данном сервере
    /// </summary>
    public void FillMyReservedChannels(List<SecChannel> myReservedChannelsDefs)
    {
        // The caller's list is kept by reference, so the Clear methods below also empty the
        // caller's list. A null here makes those Clear methods throw.
        _myAllReservedChannelsDefs = myReservedChannelsDefs;

        if (_myAllReservedChannelsDefs != null && _myAllReservedChannelsDefs.Count > 0)
        {
            _reservingLogger.LogInfo(string.Format("Количество каналов синхронизируемых с кластером: {0}", _myAllReservedChannelsDefs.Count));
        }

        // A new tracker replaces the old one only when the list is non-empty. With a null or empty
        // list the previous tracker, and its failure counters, stay in place.
        lock (_reservedServiceInstanceLock)
        {
            if (_myAllReservedChannelsDefs != null && _myAllReservedChannelsDefs.Count > 0)
            {
                _reservingAgent = new ServerReservationTracker(_commonConfigReader.GetCommonConfig());
                _reservingAgent.Initialize(_myAllReservedChannelsDefs);
            }
        }
    }
    /// <summary>
    /// Метод обнуляет список всех резервных каналов данного сервера
    /// </summary>
    public void ClearAllChannels()
    {
        _myAllReservedChannelsDefs.Clear();
    }

    /// <summary>
    /// Метод обнуляет все текущие данные по синхрнонизации каналов с кластером
    /// </summary>
    public void ClearChangedAndAllChannels()
    {
        _changeReservedChannels.Clear();
        _myAllReservedChannelsDefs.Clear();
    }

    /// <summary>
    /// Метод обнуления списка отключенных каналов и списка определенных у данного сервера резервных каналов
    /// </summary>
    public void ClearDisabledAndAllChannels()
    {
        _myDisabledReservedChannelsDefs.Clear();
        _myAllReservedChannelsDefs.Clear();
    }

    /// <summary>
    /// Each enumeration wraps every channel in a new description object over the current list, so
    /// the result reflects later changes to that list.
    /// </summary>
    IEnumerable<IChannelDescription> IServerReserving.AllReservedChannels { get { return MyAllReservedChannelsDefs.Select(channel => new SecChannelDescription(channel)); } }
    IEnumerable<IChannelDescription> IServerReserving.ChangedReservedChannels { get { return ChangeReservedChannels.Select(channel => new SecChannelDescription(channel)); } }
    IEnumerable<IChannelDescription> IServerReserving.AllReservedChannelsOld { get { return MyAllReservedChannelsDefsOld.Select(channel => new SecChannelDescription(channel)); } }
}
