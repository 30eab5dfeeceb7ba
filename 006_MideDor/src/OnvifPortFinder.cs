using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Gardalor.IpDevices.Discovery;
using Basic;

/// <summary>
/// Searches for the port of one camera address. The probe wait handles are never reset, so each instance
/// serves a single search.
/// </summary>
class OnvifPortFinder
{
    /// <summary>
    /// Slot 0 of _resetEvents is signalled by discovery. Slot i+1 belongs to _portsForSearch[i];
    /// with nine ports there are ten handles.
    /// </summary>
    private const int CommonPortEventIndex = 0;
    private const int CommonPortWaitTimeout = 2000;
    private const string OnvifDeviceFinderKey = "OnvifDeviceFinderKey";

    private readonly string _ipAddress;
    private readonly ManualResetEvent[] _resetEvents;

    private static readonly int[] _portsForSearch =
        new int[]
            {
                8999, 8000, 8001, 8002, 8899,
                801, 81, 8099, 8080
            };

    /// <summary>
    /// Volatile because the discovery event thread writes this field while the calling thread reads
    /// it.
    /// </summary>
    private volatile int _foundPort;

    public OnvifPortFinder(string ipAddress)
    {
        _ipAddress = ipAddress;
        _resetEvents = new ManualResetEvent[_portsForSearch.Length + 1];
        for (int i = 0; i < _resetEvents.Length; i++)
            _resetEvents[i] = new ManualResetEvent(false);
    }
    
    /// <summary>
    /// Отправляет запрос через onvif клиента на кэшированный порт, затем ждет порт из широковещательной рассылки, а если не проходит, то на остальные порты
    /// </summary>
    /// <param name="clientAction">Запрос через onvif клиента</param>
    /// <param name="cameraRequest">Onvif клиент</param>
    /// <returns>Найденный порт</returns>
    public int FindPort(Action<OnvifClientFactory> clientAction, OnvifClientFactory cameraRequest)
    {
        //проверяем, нет ли для ip-address кэшированного порта
        bool isSuccessSend = TrySendForCachedPort(clientAction, cameraRequest, out _foundPort);
        if (isSuccessSend)
        {
            return _foundPort;
        }

        // The discovery listener is shared under one key. Get creates it and starts searching on
        // first use, and the finally block returns it.
        OnvifDeviceFinder deviceFinderClient = Basic.Utils.SharedObject<OnvifDeviceFinder>.Get(OnvifDeviceFinderKey, CreateServicesFinderClient);
        deviceFinderClient.DeviceFound += OnServiceManagerClientDeviceFound;

        // First wait up to CommonPortWaitTimeout (2000 ms) for the camera to announce its port.
        try
        {
            //вначале ждем порт из широковещательной рассылки устройства
            int failedAnnouncedPort = -1;
            bool commonPortIsOk = _resetEvents[CommonPortEventIndex].WaitOne(CommonPortWaitTimeout);
            if (commonPortIsOk)
            {
                // The announced port is cached only after the request through it succeeds.
                int announcedPort = _foundPort;
                _resetEvents[CommonPortEventIndex].Reset();
                if (RequestByPort(clientAction, cameraRequest, announcedPort))
                {
                    PortCache.Instance.SetPort(_ipAddress, announcedPort);
                    return announcedPort;
                }
                failedAnnouncedPort = announcedPort;
            }

            //иначе опрашиваем все известные порты
            List<Task> tasks = new List<Task>();
            RequestForAllPorts(clientAction, cameraRequest, tasks);
            // Waits in 1-second slices so the loop can end once every probe has finished without
            // success, giving -1.
            bool allCompleted = false;
            while (!allCompleted)
            {
                allCompleted = tasks.All(x => x.IsCompleted);
                int resetIndex = WaitHandle.WaitAny(_resetEvents, allCompleted ? 0 : 1000);
                if (resetIndex == WaitHandle.WaitTimeout)
                    continue;

                // Index 0 means an announcement arrived during probing, so the announced port is
                // tried and used instead of a listed one if the request through it succeeds. A port
                // that already failed is not tried again, so repeated announcements cannot keep the
                // search from ending.
                int newPortIndex;
                if (resetIndex == CommonPortEventIndex)
                {
                    newPortIndex = _foundPort;
                    _resetEvents[CommonPortEventIndex].Reset();
                    if (newPortIndex == failedAnnouncedPort || !RequestByPort(clientAction, cameraRequest, newPortIndex))
                    {
                        failedAnnouncedPort = newPortIndex;
                        allCompleted = false;
                        continue;
                    }
                }
                else
                {
                    newPortIndex = _portsForSearch[resetIndex - 1];
                }
                PortCache.Instance.SetPort(_ipAddress, newPortIndex);
                // Probes still running are not cancelled and may go on invoking clientAction.
                return newPortIndex;
            }
            return -1;
        }
        finally
        {
            deviceFinderClient.DeviceFound -= OnServiceManagerClientDeviceFound;
            Basic.Utils.SharedObject<OnvifDeviceFinder>.Return(OnvifDeviceFinderKey);
        }
    }

    /// <summary>
    /// Отправляет запрос через клиента на кэшированный порт, если он есть
    /// </summary>
    /// <param name="clientAction">Запрос через onvif клиента</param>
    /// <param name="cameraRequest">Onvif клиент</param>
    /// <param name="port">кэшированный порт</param>
    /// <returns></returns>
    private bool TrySendForCachedPort(Action<OnvifClientFactory> clientAction, OnvifClientFactory cameraRequest, out int port)
    {
        port = -1;
        // The cached port is read straight into _foundPort. The out parameter stays -1 unless the
        // request succeeds.
        if (PortCache.Instance.TryGetPort(_ipAddress, out _foundPort))
        {
            MideDor.DevCon.OnvifEndpoints endpoints = cameraRequest.Endpoints.Clone();
            endpoints.Port = _foundPort;
            OnvifClientFactory request = new OnvifClientFactory(endpoints, cameraRequest.Security);
            try
            {
                clientAction.Invoke(request);
            }
            catch (EndpointNotFoundException)
            {
                // Only an unreachable endpoint clears the cached port. Any other exception goes up
                // to the caller of FindPort.
                PortCache.Instance.ClearPort(_ipAddress);
                return false;
            }
            port = _foundPort;
            return true;
        }
        return false;
    }

    /// <summary>
    /// отправляет запросы в нескольких потоках для различных портов
    /// </summary>
    /// <param name="clientAction">Запрос через onvif клиента</param>
    /// <param name="cameraRequest">Onvif клиент</param>
    /// <param name="tasks">потоки, в которых отправляются запросы</param>
    private void RequestForAllPorts(Action<OnvifClientFactory> clientAction, OnvifClientFactory cameraRequest, List<Task> tasks)
    {
        foreach (int port in _portsForSearch)
        {
            // A per-iteration copy, so each task captures its own port under C# 4 foreach closure
            // rules.
            int port1 = port;
            // LongRunning gives each blocking request its own thread instead of tying up pool
            // threads.
            Task task = new Task(() =>
                {
                    bool isSuccessSend = RequestByPort(clientAction, cameraRequest, port1);
                    if (isSuccessSend)
                    {
                        _resetEvents[Array.IndexOf(_portsForSearch, port1) + 1].Set();
                    }
                },
                                 TaskCreationOptions.LongRunning);
            tasks.Add(task);
            task.Start();
        }
    }

    /// <summary>
    /// Создает клиента для слушания широковещательной рассылки устройств onvif
    /// </summary>
    /// <returns></returns>
    private OnvifDeviceFinder CreateServicesFinderClient()
    {
        OnvifDeviceFinder result = new OnvifDeviceFinder();
        result.StartSearch();
        return result;
    }

    /// <summary>
    /// Компьютер получил сообщение от onvif устройства. Если ip-address сообщения совпадает с ip-address от клиента, то запоминается onvif порт, указанный в сообщении
    /// </summary>
    private void OnServiceManagerClientDeviceFound(object sender, DeviceFoundArgs e)
    {
        // This is a case-insensitive equality test, so only the announced address equal to
        // _ipAddress passes.
        if (!string.Equals(e.DeviceInformation.IpAddress, _ipAddress, StringComparison.InvariantCultureIgnoreCase))
        {
            return;
        }
        Dictionary<string, DiscoveryPort> ports = e.DeviceInformation.Ports;
        DiscoveryPort onvifPort;
        if (ports.TryGetValue("OnvifPort", out onvifPort))
        {
            _foundPort = onvifPort.Value;
            _resetEvents[CommonPortEventIndex].Set();
        }
    }

    /// <summary>
    /// Отправляет запрос через клиента на указанный порт
    /// </summary>
    /// <param name="action">Запрос через onvif клиента</param>
    /// <param name="cameraRequest">Onvif клиент</param>
    /// <param name="port">Порт, на который отправляется запрос</param>
    /// <returns></returns>
    private bool RequestByPort(Action<OnvifClientFactory> action, OnvifClientFactory cameraRequest, int port)
    {
        try
        {
            MideDor.DevCon.OnvifEndpoints endpoints = cameraRequest.Endpoints.Clone();
            endpoints.Port = port;
            OnvifClientFactory request = new OnvifClientFactory(endpoints, cameraRequest.Security);
            action.Invoke(request);
        }
        catch (EndpointNotFoundException)
        {
            // An unreachable port is the expected outcome of a probe and is not logged. Other
            // failures are logged.
            return false;
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "Запрос на Onvif порт " + port + " не прошел");
            return false;
        }
        return true;
    }
}
