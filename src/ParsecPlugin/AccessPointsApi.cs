/*
 * Lists the access points of an access control service whose address comes from a device service
 * named in the constructor's settings. Each call resolves that address again, opens a new client
 * with the settings' user name and password, and copies each access point's token and Name into an
 * item. Nothing is cached between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ConnectionSettings = ParsecPlugin.Onvif.OnvifServerSettings;
using DeviceApi = DeviceServiceResolver;
using AccessControlApi = ParsecPlugin.TwoFactorVerification.AccessControlClient;

namespace ParsecPlugin
{
    class AccessPointsApi
    {
        private readonly ConnectionSettings _settings;

        public AccessPointsApi(ConnectionSettings d)
        {
            _settings = d;
        }

        public async Task<AccessPointList> GetAccessPointsAsync()
        {
            var deviceApi = new DeviceApi(_settings.
                GetDeviceService());
            // The access control URL is looked up on every call, so a changed service address is
            // picked up on the next call.
            var serviceAddress = await deviceApi.GetAccessControlUrlAsync();

            var accessControlApi = new AccessControlApi(serviceAddress, _settings.UserName,
                _settings.UserPassword);
            var accessPoints = await accessControlApi.GetAccessPoints();
            var result = new AccessPointList()
            {
                AccessPoints = new List<AccessPointItem>()
            };
            foreach (var accessPoint in accessPoints.ToList())
            {
                result.AccessPoints.Add(new AccessPointItem()
                {
                    Id = accessPoint.token, Name = accessPoint.Name
                });
            }

            // The returned list wraps the same item list that was filled above.
            return new AccessPointList()
            {
                AccessPoints = result.AccessPoints
            };
        }
    }
}
