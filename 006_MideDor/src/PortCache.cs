using System.Collections.Generic;

/// <summary>
/// Remembers a port per address, with a reference count. An entry exists only from the first
/// AcquirePort until the matching last ReleasePort.
/// </summary>
class PortCache
{
    public PortCache()
    {
    }

    private static PortCache _instance;
    public static PortCache Instance
    {
        get { return _instance ?? (_instance = new PortCache()); }
    }

    /// <summary>
    /// Запомнить порт для ip-адреса
    /// </summary>
    public void SetPort(string ipAddress, int port)
    {
        lock (_ipPorts)
        {
            // The address must already have been acquired; otherwise the dictionary indexer throws
            // KeyNotFoundException.
            _ipPorts[ipAddress].Port = port;
        }
    }

    /// <summary>
    /// Получить запомненный порт для ip-адреса
    /// </summary>
    public bool TryGetPort(string ipAddress, out int port)
    {
        lock (_ipPorts)
        {
            port = -1;
            if (!_ipPorts.ContainsKey(ipAddress))
                return false;
            // A null port means the address is acquired but its port is not known yet.
            int? factPort = _ipPorts[ipAddress].Port;
            if (factPort == null)
                return false;
            port = (int)factPort;
            return true;
        }
    }

    /// <summary>
    /// Сбрасывает запомненный порт для ipAddress
    /// </summary>
    /// <param name="ipAddress"></param>
    public void ClearPort(string ipAddress)
    {
        lock (_ipPorts)
        {
            _ipPorts[ipAddress].Port = null;
        }
    }

    /// <summary>
    /// Уменьшает счетчик ссылок для ipAddress на 1
    /// </summary>
    /// <param name="ipAddress"></param>
    public void ReleasePort(string ipAddress)
    {
        lock (_ipPorts)
        {
            CacheEntry item = _ipPorts[ipAddress];
            int count = item.RefCount - 1;
            item.RefCount = count;
            // The entry is dropped when the last user releases it. Two acquires followed by two
            // releases remove it.
            if (count == 0)
                _ipPorts.Remove(ipAddress);
        }
    }

    /// <summary>
    /// Увеличить счетчик ссылок для ip-адреса
    /// </summary>
    public void AcquirePort(string ipAddress)
    {
        lock (_ipPorts)
        {
            CacheEntry entry;
            if (_ipPorts.TryGetValue(ipAddress, out entry))
                entry.RefCount++;
            else
                _ipPorts.Add(ipAddress, new CacheEntry() { Port = null, RefCount = 1 });
        }
    }

    /// <summary>
    /// Словарь, содержащий для ip-адреса запомненный порт и счетчик ссылок
    /// </summary>
    private readonly Dictionary<string, CacheEntry> _ipPorts = new Dictionary<string, CacheEntry>();

    /// <summary>
    /// Порт и количество ссылок
    /// </summary>
    private class CacheEntry
    {
        /// <summary>
        /// Запомненный порт
        /// </summary>
        public int? Port;

        /// <summary>
        /// Количество ссылок
        /// </summary>
        public int RefCount;
    }
}
