/*
 * Chooses which sub-stream class serves each channel stream type, and gives multi-server
 * configuration to the switching receivers. The constructor fills the inherited SubStreamTypeMap.
 * Real visual and thermal streams, including the low-quality and unprepared ones, map to
 * SwitchingMulticastReceiver. Fake and DvrExport map to MulticastFakeSubStream. ConfigureSubStream
 * runs the base configuration first and then initializes only the sub-streams that are
 * SwitchingMulticastReceiver instances.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.Config.CameraStreams;
using Gardalor.Config.ConfigProviding;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

//###########################################################################
public class MultiServerSubStreamSelector : MultiServerStreamBase
{
    /// <summary>
    /// Kept only to pass into each SwitchingMulticastReceiver in ConfigureSubStream, together with
    /// the settings provider below.
    /// </summary>
    private readonly IMultiServerConfigReader _multiServerConfigReader;
    private readonly ICameraStreamSettingsProvider _cameraStreamSettingsProvider;

    //###########################################################################
    public MultiServerSubStreamSelector(IServerForChannelResolver serverForChannelResolver, IMultiServerConfigReader multiServerConfigReader,
                    ICameraStreamSettingsProvider cameraStreamSettingsProvider, ConnectionParameters conParams, SubStreamParameters[] subParams)
        : base(serverForChannelResolver, conParams, subParams)
    {
        _multiServerConfigReader = multiServerConfigReader;
        _cameraStreamSettingsProvider = cameraStreamSettingsProvider;

        SubStreamTypeMap[ChannelStreamTypes.Visual] = typeof(SwitchingMulticastReceiver);
        SubStreamTypeMap[ChannelStreamTypes.Thermal] = typeof(SwitchingMulticastReceiver);
        SubStreamTypeMap[ChannelStreamTypes.VisualLq] = typeof(SwitchingMulticastReceiver);
        SubStreamTypeMap[ChannelStreamTypes.ThermalLq] = typeof(SwitchingMulticastReceiver);
        // Fake and DvrExport streams get a placeholder that starts successfully but never delivers
        // frames.
        SubStreamTypeMap[ChannelStreamTypes.Fake] = typeof(MulticastFakeSubStream);
        SubStreamTypeMap[ChannelStreamTypes.DvrExport] = typeof(MulticastFakeSubStream);
        SubStreamTypeMap[ChannelStreamTypes.UnpreparedTv] = typeof(SwitchingMulticastReceiver);
        SubStreamTypeMap[ChannelStreamTypes.UnpreparedTvLq] = typeof(SwitchingMulticastReceiver);
    }


    //###########################################################################
    protected override void ConfigureSubStream(SubStreamBase subStream)
    {
        base.ConfigureSubStream(subStream);

        // Fake sub-streams need no initialization, so anything other than a switching receiver
        // stops after the base configuration.
        if (!(subStream is SwitchingMulticastReceiver receiver))
        {
            return;
        }

        receiver.Initialize(_multiServerConfigReader, _cameraStreamSettingsProvider);
    }
}
