/*
 * Holds an ONVIF device's host, port and per-service paths, and keeps a WCF EndpointAddress for
 * each service. Every setter stores its value and rebuilds all nine addresses, so each address
 * reflects the current fields. Each address is plain HTTP, made by joining host, an optional port
 * and the path. The device address falls back to a default path when none is set.
 */
using System;
using System.ServiceModel;
using System.Globalization;

namespace MideDor.DevCon
{
	class OnvifEndpoints
	{
		/// <summary>
		/// Readonly, so a different host needs a new instance; only the port and paths can change
		/// afterwards.
		/// </summary>
		private readonly string host;

		private Int32 port;
		public Int32 Port
		{
			get => port;
			set
			{
				port = value;
				UpdateEndpoints();
			}
		}

		private String devicePath;
		public String DevicePath
		{
			get => devicePath;
			set
			{
				devicePath = value;
				UpdateEndpoints();
			}
		}

		private String mediaPath;
		public String MediaPath
		{
			get => mediaPath;
			set
			{
				mediaPath = value;
				UpdateEndpoints();
			}
		}

		private String ptzPath;
		public String PtzPath
		{
			get => ptzPath;
			set
			{
				ptzPath = value;
				UpdateEndpoints();
			}
		}

		private String imagingPath;
		public String ImagingPath
		{
			get => imagingPath;
			set
			{
				imagingPath = value;
				UpdateEndpoints();
			}
		}

		private String eventsPath;
		public String EventsPath
		{
			get => eventsPath;
			set
			{
				eventsPath = value;
				UpdateEndpoints();
			}
		}

		private String recordingPath;
		public String RecordingPath
		{
			get => recordingPath;
			set
			{
				recordingPath = value;
				UpdateEndpoints();
			}
		}

		private String searchPath;
		public String SearchPath
		{
			get => searchPath;
			set
			{
				searchPath = value;
				UpdateEndpoints();
			}
		}

		private String replayPath;
		public String ReplayPath
		{
			get => replayPath;
			set
			{
				replayPath = value;
				UpdateEndpoints();
			}
		}

		// The media2 service's path, where the device lists one (OnvifCameraBase.ResolveMedia2Path).
		private String media2Path;
		public String Media2Path
		{
			get => media2Path;
			set
			{
				media2Path = value;
				UpdateEndpoints();
			}
		}

		public EndpointAddress Media2Endpoint { get; private set; }

		private EndpointAddress deviceEndpoint;
		public EndpointAddress DeviceEndpoint
		{
			get => deviceEndpoint;
			private set => deviceEndpoint = value;
		}

		private EndpointAddress mediaEndpoint;
		public EndpointAddress MediaEndpoint
		{
			get => mediaEndpoint;
			private set => mediaEndpoint = value;
		}

		private EndpointAddress ptzEndpoint;
		public EndpointAddress PtzEndpoint
		{
			get => ptzEndpoint;
			private set => ptzEndpoint = value;
		}

		private EndpointAddress imagingEndpoint;
		public EndpointAddress ImagingEndpoint
		{
			get => imagingEndpoint;
			private set => imagingEndpoint = value;
		}

		private EndpointAddress eventsEndpoint;
		public EndpointAddress EventsEndpoint
		{
			get => eventsEndpoint;
			private set => eventsEndpoint = value;
		}

		private EndpointAddress recordingEndpoint;
		public EndpointAddress RecordingEndpoint
		{
			get => recordingEndpoint;
			private set => recordingEndpoint = value;
		}

		private EndpointAddress searchEndpoint;
		public EndpointAddress SearchEndpoint
		{
			get => searchEndpoint;
			private set => searchEndpoint = value;
		}

		private EndpointAddress replayEndpoint;
		public EndpointAddress ReplayEndpoint
		{
			get => replayEndpoint;
			private set => replayEndpoint = value;
		}

		public OnvifEndpoints(String hostAddress, Int32 portNumber)
		{
			// This is a process-wide ServicePointManager setting. Every later HTTP request in the
			// process, not only ONVIF calls, stops sending Expect: 100-continue and stops waiting
			// for the interim reply.
			System.Net.ServicePointManager.Expect100Continue = false;
			host = hostAddress;
			// Writes the field rather than the property, then rebuilds the addresses once
			// explicitly.
			port = portNumber;
			UpdateEndpoints();
		}

		private void UpdateEndpoints()
		{
			// A null or empty device path falls back to the conventional ONVIF device service
			// path. The other services have no default, so an unset path yields an address with
			// host and port only.
			String base_service_url = String.IsNullOrEmpty(devicePath) ? "/onvif/device_service" : devicePath;

			DeviceEndpoint = new EndpointAddress(BuildUrl(base_service_url));
			MediaEndpoint = new EndpointAddress(BuildUrl(mediaPath));
			PtzEndpoint = new EndpointAddress(BuildUrl(ptzPath));
			ImagingEndpoint = new EndpointAddress(BuildUrl(imagingPath));
			EventsEndpoint = new EndpointAddress(BuildUrl(eventsPath));
			RecordingEndpoint = new EndpointAddress(BuildUrl(recordingPath));
			SearchEndpoint = new EndpointAddress(BuildUrl(searchPath));
			ReplayEndpoint = new EndpointAddress(BuildUrl(replayPath));
			Media2Endpoint = new EndpointAddress(BuildUrl(media2Path));
		}

		private String BuildUrl(String path)
			=> String.Format("http://{0}{1}{2}"
				, host
				, port != 0 ? ":" + port.ToString(CultureInfo.InvariantCulture) : String.Empty
				, path);

		/// <summary>
		/// Shallow copy: the clone starts with the same EndpointAddress objects, but setters on
		/// either instance assign new ones, so later changes to one do not reach the other.
		/// </summary>
		public OnvifEndpoints Clone()
			=> (OnvifEndpoints)MemberwiseClone();
	}
}
