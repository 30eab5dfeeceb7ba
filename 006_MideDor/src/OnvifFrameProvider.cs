/*
 * A camera service that fills an empty login with "admin" and creates stream providers. Providers
 * whose type has a constructor taking connection parameters, substream parameters and a bool get
 * that bool as a video flag. Other providers that request secondary, archive, motion-detection or
 * event streams are created by the base service.
 */
using System;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

internal class OnvifFrameProvider : CameraService
{
	public OnvifFrameProvider(ConnectionParameters conParams, SubStreamParameters[] subParams) :
		base(conParams, subParams)
	{
		if (string.IsNullOrEmpty(conParams.Login))
		{
			conParams.Login = "admin";
		}
	}


	protected bool SupportsChannelStream(ChannelStreamTypes streamTypes)
	{
		return false;
	}


	public override CameraStreamBase CreateStream(Type providerType, ChannelStreamTypes streamTypes)
	{
		// Falls back to base creation only when one of these stream types is requested and the
		// three-argument constructor is missing. For any other request, providerType must have
		// that constructor, because Activator.CreateInstance looks it up by these three arguments.
		if ((streamTypes & (ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream |
			ChannelStreamTypes.MdStream | ChannelStreamTypes.Event)) != 0 &&
			providerType.GetConstructor(new[] { typeof(ConnectionParameters), typeof(SubStreamParameters[]), typeof(bool) }) == null)
		{
			return base.CreateStream(providerType, streamTypes);
		}

		// The flag is true only when a primary, extra or primary-archive stream is part of the
		// request.
		bool isVideo = (streamTypes & (ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimaryArchive)) != 0;
		var provider = (CameraStreamBase) Activator.CreateInstance(providerType, ConParams, SubParams, isVideo);
		provider.StreamTypes = base.GetStreamTypesFor(providerType);

		return provider;
	}
}
