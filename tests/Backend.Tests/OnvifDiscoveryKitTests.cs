using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.Discovery;
using Xunit;

namespace Backend.Tests
{
    // 006's ONVIF discovery kit, as the camera plug-ins hand it to the host: its three searches (UPnP, Bonjour, ONVIF)
    // each checked by the ONVIF verificator with the plug-in's brand and model patterns.
    public class OnvifDiscoveryKitTests
    {
        [Fact]
        public void KitPairsItsFindersWithTheOnvifVerificatorThatOrdersEmptyPatternsLast()
        {
            var kit = new OnvifDiscoveryKit(new Regex("ACME"), new Regex("X1"), new NetworkCredential("admin", "admin"));
            Assert.Equal(new[] { typeof(UpnpFinder), typeof(OnvifDeviceFinder), typeof(BonjourFinder) }, kit.Tools.Select(t => t.Key.GetType()));
            Assert.Equal("admin", kit.AuthInformation.UserName);

            var verificator = (OnvifDeviceVerificator)kit.Tools[1].Value;
            Assert.Equal(VerificationType.Allowed, verificator.IdentifyDevice(new DeviceInformation { BrandName = "ACME", ModelName = "X1", SupportsOnvif = true }));
            Assert.Equal(VerificationType.Denied, verificator.IdentifyDevice(new DeviceInformation { BrandName = "ACME", ModelName = "Y2" }));
            // A verificator with no pattern (any ONVIF device) comes after one for a model, either way round.
            var any = new OnvifDeviceVerificator();
            Assert.Equal(1, any.CompareTo(verificator));
            Assert.Equal(-1, verificator.CompareTo(any));
        }

        [Fact]
        public void OnvifDeviceFinderThatNeverSearchedCanBeDisposed()
        {
            var finder = new OnvifDeviceFinder();
            finder.Dispose();
        }
    }
}
