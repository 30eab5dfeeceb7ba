/*
 * Creates frame providers for a generic ONVIF camera. Sub-channel requests go to the base class.
 * Main-channel providers are created by reflection from the requested type, passing the connection
 * parameters, the sub-stream parameters and a TCP flag.
 */
using System;
using Gardalor.FrameHeaderParsing;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Basic.Threading;
using Basic.Utils.Network;
using MideDor.DevCon.Onvif;
using MideDor.DevCon.Onvif.Exceptions;
using MideDor.DevCon.Onvif.RealTimeStreaming;
using MideDor.Exceptions;
using MideDor.Misc;
using MideDor.Startup;
using MideDor.DevCon.AxisApi;
using MideDor.Logging;
using Basic;
using System.Net.Sockets;
using System.ServiceModel;

namespace MideDor.DevCon
{
	class OnvifStreamProvider : IpCameraDeviceBase
	{
		public OnvifStreamProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams) : base(conParams, subParams)
		{
			// A null or empty login is replaced with "admin" before any provider is built from
			// these parameters.
			if (String.IsNullOrEmpty(conParams.Login))
			{
				conParams.Login = "admin";
			}
		}

		protected override bool SupportsStreamType(Gardalor.IpDevices.ChannelStreamTypes streamTypes)
		{
			return false;

		}

		public override FrameProviderBase9 CreateFrameProvider(System.Type providerType, Gardalor.IpDevices.ChannelStreamTypes streamTypes)
		{
			if (streamTypes.IsSubchannel())
			{
				return base.CreateFrameProvider(providerType, streamTypes);
			}
			// TCP is chosen when the stream types carry either the logon-required flag or the
			// TCP-only flag.
			bool tcp = streamTypes.HasFlag(Gardalor.IpDevices.ChannelStreamTypes.TcpLogonRequired) || streamTypes.HasFlag(Gardalor.IpDevices.ChannelStreamTypes.TcpOnly);
			// providerType needs a public constructor taking (ConnectionParameters,
			// SubStreamParameters[], bool); otherwise Activator throws MissingMethodException.
			var result = (FrameProviderBase9)Activator.CreateInstance(providerType, new object[3] { ConParams, SubParams, tcp });
			result.SetOptions(base.GetProviderOptions(providerType));
			return result;
		}
	}
}
