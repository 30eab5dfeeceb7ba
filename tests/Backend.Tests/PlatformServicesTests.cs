using System;
using System.Collections.Generic;
using System.Diagnostics;
using Gardalor;
using Gardalor.Config;
using Gardalor.DecodingSystem;
using Gardalor.IpDevices;
using Gardalor.PlatformDependent.Daemon.Exceptions;
using QuabeTec.DecodingServer.ClientSide.VideoProviding;
using Xunit;

namespace Backend.Tests
{
    // The platform services (095) as the server uses them where Windows' services and WMI are missing: the daemon
    // service's state, the network adapters and the clock's synchronisation.
    [Collection("Environment.ExitCode")]
    public class PlatformServicesTests
    {
        // The server's start asks for the state of the platform daemon's service (ServerHost.TryUpDaemonService: the
        // session's ServiceManager, 095's DaemonControllerFactory, under the session's service names); a service that
        // cannot be asked about ends in DaemonNotFoundException with the cause inside, which the start reports.
        [Fact]
        public void StateOfAServiceNotInstalledEndsInDaemonNotFound()
        {
            var session = new ArchiveDatabaseSession();
            var serviceName = session.GetServiceSettings().GetServiceName();

            var error = Assert.Throws<DaemonNotFoundException>(() => session.GetServiceManager().GetStatus(serviceName));
            Assert.Equal(string.Empty, error.Message);
            Assert.NotNull(error.InnerException);
        }

        // The platform services' network side as the UPnP device and the network adapters request read it
        // (DaemonConnectionInfo.GetNetworkService: 095's NetworkAdapterService over WMI). Where WMI cannot be asked,
        // as here, the reading is logged and gives no adapters; setting an adapter fails with the cause inside.
        [Fact]
        public void NetworkAdaptersWithoutWmiAreNoneAndSettingOneFails()
        {
            var network = new ArchiveDatabaseSession().GetNetworkService();

            Assert.Empty(network.GetNetworkAdapters());
            var error = Assert.Throws<Gardalor.PlatformDependent.Network.Exceptions.SetNetworkAdapterParametersException>(() =>
                network.SetAdapterParameters("eth0", null, true, null, null, null, null));
            Assert.NotNull(error.InnerException);
        }

        // The platform services' clock (PlatformServicesProvider.SystemClock, 095's SystemClockController) puts the
        // computer's name to synchronise with into the net command line, so a name with anything but letters, digits,
        // '.', '-' and '_' is refused before any program is started.
        [Fact]
        public void ClockRefusesToSynchroniseWithAComputerNameThatIsNotSafe()
        {
            var clock = new PlatformServicesProvider().SystemClock;

            var error = Assert.Throws<Gardalor.PlatformDependent.SystemClock.Exceptions.SynchronizeSystemTimeException>(() =>
                clock.SynchronizeTime("server & shutdown"));
            Assert.Null(error.InnerException);
            Assert.Contains("server & shutdown", error.Message);
        }
    }
}
