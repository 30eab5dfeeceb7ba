/*
 * Applies network adapter settings sent by a client that may configure the server, then terminates
 * the application. ProcessRequestInternal only starts a thread and returns. That thread waits one
 * second, passes the adapter fields to the platform network service, then waits another second and
 * calls the terminator. Failures in any of these steps are logged.
 */
using System;
using Gardalor.Config;
using Gardalor.PlatformDependent.EnvironmentExecution;
using Gardalor.Util;

namespace Gardalor.ClientServer
{
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = false, NeedLicense = false, NeedSameVersion = false, CanExecuteWhenIncorrectState = true)]
    public class SetNetworkAdapterRequestProcessor : RequestProcessor<SetNetworkAdapterRequest>
    {
        private readonly PlatformServicesProvider _platformServicesProvider;
        private readonly IAppTerminator _appTerminator;
        private readonly IAuthorizator _authorizator;

        public SetNetworkAdapterRequestProcessor(PlatformServicesProvider platformServicesProvider, IAppTerminator appTerminator, IAuthorizator authorizator)
        {
            _platformServicesProvider = platformServicesProvider;
            _appTerminator = appTerminator;
            _authorizator = authorizator;
        }

        public override String ToString()
        {
            return @"SetNetworkAdapterRequestProcessor";
        }

        protected override Exception _ValidateRequestSafe(SetNetworkAdapterRequest request)
        {
            if (!BrirarelEditionCapabilities.IsSupportNetworkInterfaces(BrirarelEditionCapabilities.GetCurrentServerEdition()))
                return new Exception("Изменение настроек сетевого адаптера не поддерживается.");

            // Either configure rights or superuser credentials are enough; any other caller counts
            // toward the anti-flood check.
            if (_authorizator.CanConfigure(request.AuthInfo) || _authorizator.AuthenticateSuperUser(request.AuthInfo)) return null;
            CheckAntiFloodWhenIncorrectLoginOrPassword();
            return new ServerAccessDeniedException(GetType().Name);
        }

        protected override void ProcessRequestInternal(SetNetworkAdapterRequest request)
        {
            // The adapter info travels as the thread parameter and is cast back inside the thread.
            ThreadWrapper.RunWithParameter(request.AdapterInfo, threadArgs =>
            {
                try
                {
                    // The adapter is changed only after this one-second delay, which starts once
                    // the thread is running.
                    System.Threading.Thread.Sleep(1000);

                    NetworkAdapterInfo adapterInfo = (NetworkAdapterInfo) threadArgs.Parameter;
                    INetworkAdapterService configurator = _platformServicesProvider.NetworkInterfacesService;
                    try
                    {
                        // A null IsDhcpEnabled is treated as false, so static addresses are
                        // applied.
                        configurator.SetAdapterParameters(adapterInfo.ServiceName, adapterInfo.MacAddress, adapterInfo.IsDhcpEnabled.GetValueOrDefault(false),
                                                      adapterInfo.ConfIpAddresses, adapterInfo.ConfIpSubnets, adapterInfo.ConfDefaultIpGateways, adapterInfo.ConfDnsServers);
                    }
                    finally
                    {
                        // Being in finally, the delay and the termination run whether or not
                        // SetAdapterParameters threw.
                        System.Threading.Thread.Sleep(1000);
                        _appTerminator.TerminateGalsaVel(12, string.Empty);
                    }
                }
                catch (Exception e)
                {
                    // Also catches an exception from the terminator, since the finally block runs
                    // inside this try.
                    LoggerFactory.LogErrorWithMessage(e, string.Empty);
                }
            }, @"Set Adapter Thread");
        }
    }
}
