using Gardalor.PlatformDependent.Daemon.Exceptions;
using Xunit;

namespace Backend.Tests
{
    public class DaemonHelpersTests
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
    }
}
