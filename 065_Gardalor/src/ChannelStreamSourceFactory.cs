/*
 * Fills the base factory's table of which frame-source type to build for each channel stream. Main
 * and secondary streams get the auto-switching multicast/unicast source, while other and sound
 * streams get a direct source. Both constructors fill the same table; only the first also forces
 * the supplied auth info.
 */
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

public class ChannelStreamSourceFactory : ChannelStreamSourceFactoryBase
{
	public ChannelStreamSourceFactory(ConnectionParameters conParams, SubStreamParameters[] subParams, AuthInfo forceAuthInfo)
		: base(conParams, subParams)
	{
		SourceTypesByStream[ChannelStreamTypes.MAIN] = typeof(AutoSwitchingFrameSource);
		SourceTypesByStream[ChannelStreamTypes.SECONDARY] = typeof(AutoSwitchingFrameSource);
		SourceTypesByStream[ChannelStreamTypes.OTHER] = typeof(DirectFrameSource);
		SourceTypesByStream[ChannelStreamTypes.SOUND] = typeof(DirectFrameSource);
		SetForcedAuthInfo(forceAuthInfo);
	}

	public ChannelStreamSourceFactory(ConnectionParameters conParams, SubStreamParameters[] subParams)
		: base(conParams, subParams)
	{
		SourceTypesByStream[ChannelStreamTypes.MAIN] = typeof(AutoSwitchingFrameSource);
		SourceTypesByStream[ChannelStreamTypes.SECONDARY] = typeof(AutoSwitchingFrameSource);
		SourceTypesByStream[ChannelStreamTypes.OTHER] = typeof(DirectFrameSource);
		SourceTypesByStream[ChannelStreamTypes.SOUND] = typeof(DirectFrameSource);
	}
}
