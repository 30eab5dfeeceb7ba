/*
 * Builds the REST view of one server, joining its stored settings with two license summaries: the
 * totals held on the server and the usage computed by LicenseCheckHelper, both converted by
 * ToRestLicParams.
 */
using System.Linq;
using Gardalor.Config;
using ConfigStorage.Rest.Configure.Objects.System;

class ServerRestMapper
{
    public RestServer ToRestServer(Gardalor.Config.CommonConfig config, System.Guid serverId)
    {
        // First throws InvalidOperationException when no server has this id, instead of returning
        // null.
        var server = config.Servers.First(s => s.Id == serverId);
        var totalLicParams = server.LicParams;
        var usedLicParams = Gardalor.Config.LicenseCheckHelper.GetUsedLicParams(config, serverId);

        var restServer = new RestServer
        {
            Id = server.Id,
            Name = server.Name,
            Hostname = server.Ip,
            Port = server.Port,
            IsReplicationServer = server.IsReplicationServer,
            IsVideoAnalyticsServer = server.IsVideoAnalyticsServer(),
            UseFastReservation = server.UseFastReservation,
            TotalLicParams = ToRestLicParams(totalLicParams),
            UsedLicParams = ToRestLicParams(usedLicParams)
        };
        return restServer;
    }

    /// <summary>
    /// The same field mapping serves totals and usage, so in the used object each Max field carries
    /// whatever GetUsedLicParams placed there.
    /// </summary>
    private RestLicParams ToRestLicParams(Gardalor.Config.LicParams licParams)
    {
        return new RestLicParams
        {
            Channels = licParams.MaxCameras,
            SoundChannels = licParams.MaxSoundChannels,
            PtzChannels = licParams.MaxPTZChannels,
            PlateRecognCompleteChannels = licParams.MaxPlateRecognChannels,
            PlateRecognLightChannels = licParams.MaxLannoNiaChannels,
            PeopleCounterChannels = licParams.MaxPeopleCntChannels,
            ReservedChannels = licParams.MaxReservedChannels
        };
    }

}
