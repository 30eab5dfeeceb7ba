/*
 * Builds the ONVIF connection for one camera channel from its connection parameters, then
 * discovers the device's service paths. The constructor derives host, port and device path. It
 * wraps them in an endpoint set and a digest-authenticated client factory, and a
 * time-synchronising invoker shares that factory. ResolveServiceEndpoints has to run before media,
 * PTZ, imaging, events or replay clients are used: it aligns the local and camera clocks, loads
 * capabilities and writes each advertised service path into the endpoints. Subclasses then pick
 * sub-stream parameters and narrow media profiles to the configured channel through the device's
 * video source list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using MideDor.DevCon.Onvif;
using MideDor.DevCon.Onvif.Core;
using MideDor.DevCon.Onvif.Exceptions;
using MideDor.DevCon.Onvif.RealTimeStreaming;
using MideDor.Misc;
using MideDor.DevCon.AxisApi;

namespace MideDor.DevCon
{
	abstract class OnvifDeviceBase
	{
		/// <summary>
		/// Host, port and device path joined as "host:port/path" with no scheme; the time-sync
		/// invoker receives it together with the raw address.
		/// </summary>
		protected string ServiceUrl;

		protected Gardalor.RealTimeFrameProviding.ConnectionParameters ConParams;

		private readonly Gardalor.RealTimeFrameProviding.SubStreamParameters[] _subParams;

		private readonly bool isAlternativeStream;

		protected MideDor.OnvifDeviceManagment.Capabilities DeviceCapabilities;
		/// <summary>
		/// Stays false until ResolveServiceEndpoints finds an events service address in the
		/// capabilities.
		/// </summary>
		protected bool eventsSupported;

		public readonly OnvifEndpoints Endpoints;
		protected readonly OnvifClientFactory ClientFactory;
		protected CameraTimeSync Invoker;

		public bool HasEventsSupport { get => eventsSupported; }

		protected OnvifDeviceBase(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams,
		                          Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams,
		                          bool isAlternativeStream,
		                          bool isUsingOnlyExternalPort)
		{
			ConParams = conParams;
			_subParams = subParams;
			this.isAlternativeStream = isAlternativeStream;

			String serverAddress = NetworkAddressHelper.GetAddressPart(ConParams.Address, AddressPart.Main, ConParams.Address);

			// Unless only the external port is allowed, an externally defined entry keyed by 80
			// wins; otherwise CameraNetworkInfo derives the port from the parameters, given 80.
			// When only the external port is allowed, that entry's value is used as it stands.
			int port;
			if(!isUsingOnlyExternalPort)
			{
				if (conParams.ExternalNetworkPortStorage[80].IsExternallyDefined)
				{
					port = conParams.ExternalNetworkPortStorage[80].PortValue;
				}
				else
				{
					port = CameraNetworkInfo.GetNetworkPortFromAddress(ConParams, 80);
				}
			}
			else
			{
				port = conParams.ExternalNetworkPortStorage[80].PortValue;
			} 

			String address = NetworkAddressHelper.GetAddressPart(ConParams.Address, AddressPart.Resource, String.Empty);
			ServiceUrl = String.Format("{0}:{1}/{2}", serverAddress, port, address);

			// At first only the device path is set. The other service paths stay null until
			// ResolveServiceEndpoints fills them, so until then their addresses hold only scheme,
			// host and port.
			Endpoints = new OnvifEndpoints(serverAddress, port) { DevicePath = address };

			ClientFactory = new OnvifClientFactory(
						   Endpoints
						 , new OnvifSecurity(CameraNetworkInfo.GetCredential(conParams)
										   , SecurityPasswordType.Digest)
					   );

			Invoker = new CameraTimeSync(ClientFactory, ServiceUrl, ConParams.Address);
		}

		/// <summary>
		/// Index 0 is the main sub-stream and index 1 the alternative one, so choosing the
		/// alternative needs at least two entries.
		/// </summary>
		protected SubStreamParameters MySubStreamParameters
		{
			get
			{
				if (isAlternativeStream)
				{
					return _subParams[1];
				}
				else
				{
					return _subParams[0];
				}
			}
		}
		protected bool HasMultipleSubStreams
		{
			get
			{
				return _subParams.Length > 1;
			}
		}

		/// <summary>
		/// Returns the sub-stream that MySubStreamParameters did not choose. With a single entry,
		/// both properties return the same parameters.
		/// </summary>
		protected SubStreamParameters OtherSubStreamParameters
		{
			get
			{
				if (_subParams.Length == 1)
				{
					return _subParams[0];
				}

				if (isAlternativeStream)
				{
					return _subParams[0];
				}
				else
				{
					return _subParams[1];
				}			   
			}
		}

		public void ResolveServiceEndpoints()
		{
			// Taken just before the camera time request, so that the local and server bases
			// describe about the same moment; a delay between the two would skew the offset
			// between them.
			this.ClientFactory.Security.LocalTimeBase = DateTime.UtcNow;

			if (!this.Invoker.TryExecute(factory =>
			{
				factory.Security.ServerTimeBase = factory.GetDeviceDateTime();
			}))
			{
				Logger.Warn(@"Cannot get camera time using ONVIF. Skipping service path requests.");
				// Without the camera's time, both bases come from the local clock and differ only
				// by the moments at which they were read.
				this.ClientFactory.Security.ServerTimeBase = DateTime.UtcNow;
			}

			// Capabilities are mandatory: a failed call or a null result raises OnvifException
			// before any service path is set.
			if (!this.Invoker.TryExecute(LoadCapabilities)
			|| DeviceCapabilities == null)
			{
				throw new OnvifException(@"Не удалось получить возможности Onvif-устройства");
			}

			// The media path is applied unconditionally; the PTZ, imaging, events and extension
			// services below are applied only when the device advertises an address for them.
			ClientFactory.Endpoints.MediaPath = ExtractResourcePath(DeviceCapabilities.Media.XAddr);

			MideDor.OnvifDeviceManagment.RealTimeStreamingCapabilities rsc = DeviceCapabilities.Media.StreamingCapabilities;
			if (rsc != null)
			{
				// Plain RTP over TCP or RTP over RTSP over TCP each counts as support, but only
				// when its Specified companion is also true. Missing support only logs a warning,
				// and resolution continues.
				if(!(rsc.RTP_TCPSpecified && rsc.RTP_TCP) && !(rsc.RTP_RTSP_TCPSpecified && rsc.RTP_RTSP_TCP))
				{
					Logger.Warn(@"Не обнаружена поддержка RTP over TCP");
				}
			}

			if (!String.IsNullOrEmpty(DeviceCapabilities.PTZ?.XAddr))
			{
				ClientFactory.Endpoints.PtzPath = ExtractResourcePath(DeviceCapabilities.PTZ.XAddr);
			}
			if (!String.IsNullOrEmpty(DeviceCapabilities.Imaging?.XAddr))
			{
				ClientFactory.Endpoints.ImagingPath = ExtractResourcePath(DeviceCapabilities.Imaging.XAddr);
			}
			if (!String.IsNullOrEmpty(DeviceCapabilities.Events?.XAddr))
			{
				ClientFactory.Endpoints.EventsPath = ExtractResourcePath(DeviceCapabilities.Events.XAddr);

				eventsSupported = true; // Events are supported
			}

			// Without an extension block, the recording, search and replay paths stay null, so
			// those addresses remain at bare host and port.
			if (DeviceCapabilities.Extension == null)
			{
				return;
			}
			if (!String.IsNullOrEmpty(DeviceCapabilities.Extension.Recording?.XAddr))
			{
				ClientFactory.Endpoints.RecordingPath = ExtractResourcePath(DeviceCapabilities.Extension.Recording.XAddr);
			}
			if (!String.IsNullOrEmpty(DeviceCapabilities.Extension.Search?.XAddr))
			{
				ClientFactory.Endpoints.SearchPath = ExtractResourcePath(DeviceCapabilities.Extension.Search.XAddr);
			}
			if (!String.IsNullOrEmpty(DeviceCapabilities.Extension.Replay?.XAddr))
			{
				ClientFactory.Endpoints.ReplayPath = ExtractResourcePath(DeviceCapabilities.Extension.Replay.XAddr);
			}
		}

		/// <summary>
		/// ChannelNum is 1-based: channel 2 looks at video source index 1, so at least two sources
		/// are needed, or an empty list comes back. Profiles keep their input order and are kept
		/// when their video source configuration names that source's token. GetVideoSources throws
		/// on failure.
		/// </summary>
		protected IEnumerable<MideDor.OnvifMedia.Profile> FilterProfilesByChannel(IEnumerable<MideDor.OnvifMedia.Profile> profilesToCheck)
		{
			int targetVideoSourceIndex = ConParams.ChannelNum - 1;

			var videoSources = GetVideoSources();
			var result = new List<MideDor.OnvifMedia.Profile>();

			if (videoSources.Length <= targetVideoSourceIndex)
			{
				return result;
			}

			string targetVideoSourceToken = videoSources.ElementAt(targetVideoSourceIndex).token;

			foreach (var profile in profilesToCheck)
			{
				if (profile?.VideoSourceConfiguration?.SourceToken == targetVideoSourceToken)
				{
					result.Add(profile);
				}
			}

			return result;
		}

		/// <summary>
		/// The media client is created and disposed inside the invoker callback. A failed call
		/// raises OnvifException rather than returning null.
		/// </summary>
		protected MideDor.OnvifMedia.VideoSource[] GetVideoSources()
		{
			MideDor.OnvifMedia.VideoSource[] result = null;

			if (!Invoker.TryExecute(factoryArgument =>
			   {
				   using (var client = factoryArgument.CreateMediaClient())
				   {
					   result = client.GetVideoSources();
				   }
			   }))
			{
				throw new OnvifException(@"Не удалось получить VideoSources устройства");
			}

			return result;
		}

		private static string ExtractResourcePath(string url)
		{
			string hostAndPath = url.Substring(url.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ? "https://".Length : "http://".Length);

			string resource = NetworkAddressHelper.GetAddressPart(hostAndPath, AddressPart.Resource, hostAndPath);

			return resource;
		}

		/// <summary>
		/// Opens a device client with the flag set to true, requests every capability category and
		/// stores the answer in DeviceCapabilities, where ResolveServiceEndpoints reads it.
		/// </summary>
		private void LoadCapabilities(OnvifClientFactory factory)
		{
			using (var client = factory.CreateDeviceClient(true))
			{				
				DeviceCapabilities = client.GetCapabilities(MideDor.OnvifDeviceManagment.CapabilityCategory.All);
			}
		}
	}
}
