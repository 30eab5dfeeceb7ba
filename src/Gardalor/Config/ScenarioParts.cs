using System;
using System.Collections.Generic;

namespace Gardalor.Config
{
	/// <summary>
	/// A user's scenario on a channel: what it does (its actions).
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class UserScenario
	{
		public UserScenario()
		{
			Id = Guid.NewGuid();
			ScenarioActions = new List<object>();
		}

		public Guid Id { get; set; }

		/// <summary>The name the user sees the scenario by (RunUserScenarioRequestProcessor: the event's initiator).</summary>
		public string Name { get; set; }

		public List<object> ScenarioActions { get; set; }
	}

	/// <summary>
	/// A plan (a floor plan image) of the system and its place in the plans' tree.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class Plan
	{
		public Plan()
		{
			Id = Guid.NewGuid();
			Children = new List<Guid>();
			cameras = new List<PlansCamera>();
			coord_links = new List<PlansCoordLink>();
		}

		public Guid Id { get; set; }

		public Guid ImageId { get; set; }

		public Guid Parent { get; set; }

		public List<Guid> Children { get; set; }

		public int ChildrenCount => Children.Count;

		/// <summary>The cameras placed on the plan.</summary>
		public List<PlansCamera> cameras { get; set; }

		/// <summary>The passages from this plan to other plans.</summary>
		public List<PlansCoordLink> coord_links { get; set; }

		/// <summary>Scales plan units into the distance the walking speed of the cross-camera model is given in.</summary>
		public double ScaleFactor { get; set; }

		/// <summary>The camera of the channel placed on this plan, or null (the plan timeline's camera positions).</summary>
		public PlansCamera GetCameraById(Guid channelId)
		{
			return cameras == null ? null : cameras.Find(x => x.channel_id == channelId);
		}
	}

	/// <summary>
	/// Monitoring of the system by a monitoring server: the servers it watches, and the proxy it is reached through.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class MonitoringInfo
	{
		public MonitoringInfo()
		{
			ServerForMonitoring = new List<Guid>();
			ProxySettings = new ProxySettings();
		}

		public bool MonitoringIsEnabled { get; set; }

		public string MonitoringUrl { get; set; }

		public string MonitoringUserName { get; set; }

		public string MonitoringPass { get; set; }

		/// <summary>
		/// How often the system's state is pushed to the monitoring server.
		/// </summary>
		public int MonitoringPushIntervalMs { get; set; }

		/// <summary>
		/// Servers added to the system are watched too.
		/// </summary>
		public bool MonitoringNewServerEnabled { get; set; }

		public List<Guid> ServerForMonitoring { get; set; }

		public ProxySettings ProxySettings { get; set; }
	}

	/// <summary>
	/// The server of the system that the monitoring reaches the others through, when that is on.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ProxySettings
	{
		public bool IsProxyServerEnabled { get; set; }

		public Guid ProxyServerId { get; set; }

		private string _proxyLocalUrl;
		private string _proxyExternalUrl;

		/// <summary>
		/// Kept as the two addresses, so the settings are stored with the configuration.
		/// </summary>
		public Gardalor.ClientServer.ServerUrls ProxyServerUrls
		{
			get { return _proxyLocalUrl == null && _proxyExternalUrl == null ? null : new Gardalor.ClientServer.ServerUrls(_proxyLocalUrl, _proxyExternalUrl); }
			set
			{
				_proxyLocalUrl = value?.LocalUrl;
				_proxyExternalUrl = value?.ExternalUrl;
			}
		}
	}

	/// <summary>
	/// Server ids with a meaning of their own.
	/// </summary>
	public static class ServerIdConstants
	{
		/// <summary>
		/// Stands for "no server" where a channel's video analytics server is set on purpose to none.
		/// </summary>
		public static readonly Guid EmptyServerId = new Guid("00000000-0000-0000-0000-000000000001");
	}
}
