/*
 * Server entry for REST: id, name, host and optional port, role flags, and total and used license
 * counts by channel type.
 */
using System;

namespace ConfigStorage.Rest.Configure.Objects.System
{
    [Serializable]
    [GardalorSerializable]
    internal class RestServer
    {
        public Guid Id;
        public string Name;
        public string Hostname;
        public int? Port;
        public bool? IsReplicationServer;
        public bool? IsVideoAnalyticsServer;
        public bool? UseFastReservation;
        public RestLicParams TotalLicParams;
        public RestLicParams UsedLicParams;
    }
}
