/*
 * Publishes a UPnP root device with one service that answers two remote actions: Get1 returns the
 * host's network adapters as a serialized packet, and Set1 applies new settings to one adapter and
 * then ends the application. The constructor builds the device description, adds the HTTP port and
 * service status as custom fields, and attaches both handlers to the service; Start and Stop then
 * announce or withdraw the device. Both handlers check the edition and, only when a configuration
 * exists, the caller's credentials. They report the outcome as UTF-8 bytes, where an empty result
 * means success.
 */
using Gardalor.Config;
using Intel.UPNP;
using System;
using System.Text;
using System.Threading;
using Localization;

namespace Gardalor.Upnp
{
    /// <summary>
    /// Класс, реализующий механизм динамического конфигурирования GalsaVel
    /// </summary>
    internal class McUpnpDevice
    {
        /// <summary>
        /// Announced as a UPnP root device so administrators on the local network can read and
        /// change adapter settings through the Get1 and Set1 actions of the GalsaVel
        /// service.
        /// </summary>
        private readonly UPnPDevice device;
        /// <summary>
        /// Supplies the network adapter service, used both to read adapters in Get1 and to change
        /// them in Set1.
        /// </summary>
        private readonly DaemonConnectionInfo _platformServicesProvider = null;
        /// <summary>
        /// Ends the process after Set1 has tried to apply new adapter settings.
        /// </summary>
        private readonly ApplicationTerminator _appTerminator = null;
        /// <summary>
        /// ConfigExists decides whether callers must authenticate; without a configuration both
        /// actions skip the credential check.
        /// </summary>
        private readonly IGeneralConfigParamsReader _generalConfigParams = null;
        /// <summary>
        /// Accepts the superuser, or otherwise resolves a user whose group must allow
        /// configuration.
        /// </summary>
        private readonly IAuthorizator _authorizator = null;

		public McUpnpDevice(DaemonConnectionInfo platformServicesProvider, int mcHttpPort, string servStatus, ApplicationTerminator appTerminator, IGeneralConfigParamsReader generalConfigParams, IAuthorizator authorizator)
        {
            _platformServicesProvider = platformServicesProvider;
            _appTerminator = appTerminator;
            _generalConfigParams = generalConfigParams;
            _authorizator = authorizator;

            // The fixed UDN means every instance announces the same device identity.
            device = UPnPDevice.CreateRootDevice(60, 1.0, "uuid:Dynamic_Conf_GalsaVel");
            // These custom fields let a client read the HTTP port and service status from the
            // device description without calling an action.
            device.AddCustomFieldInDescription("mc_http_port", mcHttpPort.ToString(), "McHttpPort");
            device.AddCustomFieldInDescription("serv_status", servStatus, "ServiceStatus");

            device.FriendlyName = "Galsavel";
            device.Manufacturer = "Gardalor";
            device.ManufacturerURL = "http://www.gardalor.example";
            device.ModelName = BrirarelEditionCapabilities.GetCurrentServerEdition();
            device.ModelDescription = String.Format("{0} | {1}",
                new VersionInfo().RevisionNumber(),
                BrirarelEditionCapabilities.GetCurrentServerEdition());
            device.ModelNumber = new VersionInfo().ProductVersion();
            device.HasPresentation = false;
            device.DeviceURN = "urn:macroscop/device/GalsaVel";

            // Get1 and Set1 calls on this service are routed to the two handlers below.
            DvGalsaVel server = new DvGalsaVel();
            server.External_get1 = GalsaVel_get1;
            server.External_set1 = GalsaVel_set1;
            device.AddService(server);
        }

        /// <summary>
        /// Запустить механизм динамического конфигурирования
        /// </summary>
        public void Start()
        {
            device.StartDevice();
        }

        /// <summary>
        /// Остановить механизм динамического конфигурирования
        /// </summary>
        public void Stop()
        {
            device.StopDevice();
        }

        /// <summary>
        /// Обработчик вызова функции Get1 сервиса GalsaVel
        /// </summary>
        /// <param name="str3">Логин пользователя для авторизации</param>
        /// <param name="str4">Пароль пользователя для авторизации</param>
        /// <param name="byte2">
        /// В случае успешного получения списка сетевых интерфейсов - сериализованный
        /// объект типа <see cref="NetworkAdaptersGetPacket"/>.
        /// </param>
        /// <param name="res2">
        /// Данные, возвращаемые как результат выполнения вызова сервиса.
        /// В случае успешного вызова - пустая строка.
        /// В случае ошибки - UTF8-строка с сообщением об ошибке
        /// </param>
        public void GalsaVel_get1(String str3, String str4, out byte[] byte2, out byte[] res2)
        {
            // Assigned up front so that every return path leaves the out value set; it stays null
            // on every failure and also when no adapters are found.
            byte2 = null;

            try
            {
                // The edition is checked before the credentials, so an unsupported edition is
                // refused without authenticating.
                if (!BrirarelEditionCapabilities.IsSupportNetworkInterfaces(BrirarelEditionCapabilities.GetCurrentServerEdition()))
                {
                    res2 = new UTF8Encoding(true).GetBytes(global::Localization.Strings.GardalorServer.McUpnpDevice.GetIpThroughUpnpNotSupportedEditionMessage);
                    return;
                }

                // With a configuration present, the caller must be the superuser or an
                // authenticated user whose group can configure; a missing user or group counts as
                // denied.
                if (_generalConfigParams.ConfigExists)
                {
                    AuthInfo authInfo = AuthInfo.CreateFromStrings(str3, str4);
                    if (!_authorizator.AuthenticateSuperUser(authInfo))
                    {
                        User user = _authorizator.TryGetAuthenticatedUser(authInfo);
                        if (user == null ||
                            user.Group == null ||
                            !user.Group.CanConfigure)
                        {
                            res2 = new UTF8Encoding(true).GetBytes(global::Localization.Strings.GardalorServer.McUpnpDevice.AuthorizationErrorMessage);
                            return;
                        }
                    }
                }

                var networkAdapters = _platformServicesProvider.GetNetworkService().GetNetworkAdapters();
                // A null or empty adapter list is not an error: the call reports success with
                // byte2 left null.
                if (networkAdapters != null && networkAdapters.Count > 0)
                {
                    NetworkAdaptersGetPacket packet = new NetworkAdaptersGetPacket(networkAdapters);
                    byte2 = packet.Serialize();
                    // A null serialization result is reported as a packing error rather than as
                    // success.
                    if (byte2 == null)
                    {
                        res2 = new UTF8Encoding(true).GetBytes(global::Localization.Strings.GardalorServer.McUpnpDevice.DataPackingErrorMessage);
                        return;
                    }
                }

                // GetBytes never writes the UTF-8 preamble, so success is a zero-length array even
                // though the encoding was created with a BOM.
                res2 = new UTF8Encoding(true).GetBytes("");    // Успех
            }
            catch (Exception ex)
            {
                ErrorLogger.Process(ex, "");
                res2 = new UTF8Encoding(true).GetBytes(global::Localization.Strings.GardalorServer.McUpnpDevice.UnexpectedErrorMessage);
            }
        }

        /// <summary>
        /// Обработчик вызова функции Set1 сервиса GalsaVel
        /// </summary>
        /// <param name="byte1">
        /// Параметры устанавливаемой конфигурации. Должны представлять
        /// сериализованный объект типа <see cref="NetworkAdaptersSetPacket"/>
        /// </param>
        /// <param name="res1">
        /// Данные, возвращаемые как результат выполнения вызова сервиса.
        /// В случае успешного вызова - пустая строка.
        /// В иных случаях - UTF8-строка с сообщением об ошибке
        /// </param>
        public void GalsaVel_set1(byte[] byte1, out byte[] res1)
        {
            try
            {
                // Deserializing comes before the edition check, so a null packet or one without
                // AdapterInfo falls through to the unexpected-error reply in every edition.
                NetworkAdaptersSetPacket packet = NetworkAdaptersSetPacket.Deserialize(byte1);
                if (packet != null && packet.AdapterInfo != null)
                {
                    if (!BrirarelEditionCapabilities.IsSupportNetworkInterfaces(BrirarelEditionCapabilities.GetCurrentServerEdition()))
                    {
                        res1 = new UTF8Encoding(true).GetBytes(global::Localization.Strings.GardalorServer.McUpnpDevice.SetIpThroughUpnpNotSupportedEditionMessage);
                        return;
                    }

                    if (_generalConfigParams.ConfigExists)
                    {
                        // In Set1 the credentials travel inside the packet rather than as separate
                        // arguments.
                        AuthInfo authInfo = AuthInfo.CreateFromStrings(packet.uname, packet.upwd);
                        if (!_authorizator.AuthenticateSuperUser(authInfo))
                        {
                            User user = _authorizator.TryGetAuthenticatedUser(authInfo);
                            if (user == null ||
                                user.Group == null ||
                                !user.Group.CanConfigure)
                            {
                                res1 = new UTF8Encoding(true).GetBytes(global::Localization.Strings.GardalorServer.McUpnpDevice.AuthorizationErrorMessage);
                                return;
                            }
                        }
                    }

                    // The change runs on a pool thread, so the reply below is returned at once;
                    // success means only that the request was accepted, not that the adapter was
                    // changed.
                    ThreadPool.QueueUserWorkItem(delegate(object notUsed)
                    {
                        try
                        {
                            INetworkAdapterService networkService = _platformServicesProvider.GetNetworkService();
                            try
                            {
                                // A null IsDhcpEnabled is passed as false, so DHCP is treated as
                                // disabled.
                                networkService.SetAdapterParameters(
                                        packet.AdapterInfo.ServiceName,
                                        packet.AdapterInfo.MacAddress,
                                        packet.AdapterInfo.IsDhcpEnabled ?? false,
                                        packet.AdapterInfo.ConfIpAddresses,
                                        packet.AdapterInfo.ConfIpSubnets,
                                        packet.AdapterInfo.ConfDefaultIpGateways,
                                        packet.AdapterInfo.ConfDnsServers);
                            }
                            finally
                            {
                                // Because this is in a finally block, the process waits one second
                                // and is terminated with code 0 even when SetAdapterParameters
                                // throws. That exception reaches the outer catch only if Terminate
                                // returns.
                                Thread.Sleep(1000);
                                _appTerminator.Terminate(0, "");
                            }
                        }
                        catch (Exception exception)
                        {
                            // Without this catch, an exception from getting the service, changing
                            // the adapter or terminating would go unhandled on a pool thread.
                            ErrorLogger.Process(exception, "");
                        }
                    });

                    res1 = new UTF8Encoding(true).GetBytes("");     // Успех
                    return;
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Process(ex, "");
            }
            // Reached when the packet is null, has no AdapterInfo, or any step above throws.
            res1 = new UTF8Encoding(true).GetBytes(global::Localization.Strings.GardalorServer.McUpnpDevice.UnexpectedErrorMessage);
        }
    }
}
