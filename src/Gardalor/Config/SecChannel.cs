using System;
using System.Collections.Generic;
using Gardalor.DecodingProviding;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Schedule;
using Gardalor.Tour;
using QuabeTec.PlatformInvoke;

namespace Gardalor.Config
{
	/// <summary>
	/// A channel (a camera's video) of the system.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class SecChannel : Gardalor.IChannelDescription
	{
		public SecChannel()
		{
			Id = Guid.NewGuid();
			AnalyticModules = new List<Guid>();
			UserScenarios = new List<UserScenario>();
			SheduledTasksList = new List<ScheduledTask>();
			PTZTours = new List<PtzTour>();
			EventHandlers = new Dictionary<Guid, List<ScenarioAction>>();
			AttachedEventProcessors = new List<Guid>();
			EventProcessorsSettings = new Dictionary<Guid, byte[]>();
			AnalystsSettings = new Dictionary<Guid, byte[]>();
			Zones = new List<MDZoneDef>();
			StreamStates = new Dictionary<StreamTypes, ChannelStreamState>();
		}

		public Guid Id { get; set; }

		public string Name { get; set; }

		/// <summary>
		/// The address of the channel's device.
		/// </summary>
		public string Ip { get; set; }

		public bool IsDisabled { get; set; }

		/// <summary>
		/// The server sends the channel's video to the multicast group as well.
		/// </summary>
		public bool MulticastEnabled { get; set; }

		/// <summary>
		/// The multicast group (its address) the channel's video is sent to when multicast is on.
		/// </summary>
		public string MulticastGroup { get; set; }

		/// <summary>
		/// The channel's video is pushed to the cloud instead of being served by the server's own thread.
		/// </summary>
		public bool PushToCloud { get; set; }

		/// <summary>
		/// The ids of the analytics modules working on the channel.
		/// </summary>
		public List<Guid> AnalyticModules { get; set; }

		/// <summary>The analytics modules working on the channel, as the analytics callers name them.</summary>
		public List<Guid> AttachedAnalysts => AnalyticModules;

		/// <summary>Whether any analytics module is attached to the channel (set with the REST configuration's analysts).</summary>
		public bool UseAnalysts { get; set; }

		public List<UserScenario> UserScenarios { get; set; }

		public List<ScheduledTask> SheduledTasksList { get; set; }

		/// <summary>
		/// The archive depth of the channel in days: kept at least the minimum, removed past the maximum.
		/// </summary>
		public double ArchiveMinDeepnessInDays { get; set; }

		public double ArchiveMaxDeepnessInDays { get; set; }

		/// <summary>
		/// The thinning layers of the channel's archive; null when thinning is off.
		/// </summary>
		public ArchiveThinningSettings ArchiveThinningSettings { get; set; }

		/// <summary>
		/// The registered device type of the channel's device.
		/// </summary>
		public Guid DevTypeId { get; set; }

		/// <summary>
		/// How the device delivers its frames when it pushes them to the server instead of being connected to.
		/// </summary>
		public PushTypes PushDeviceTypes { get; set; }

		/// <summary>
		/// Clients and other servers take the channel's frames through this server.
		/// </summary>
		public bool IsProxyEnabled { get; set; }

		public bool IsSoundOn { get; set; }

		/// <summary>
		/// The camera's own motion detector is used (its MD stream is received) instead of the server's.
		/// </summary>
		public bool IsCamMDEnabled { get; set; }

		public bool IsMotionDetectorEnabled { get; set; }

		/// <summary>The face detector of older configurations (its mode: FdModes).</summary>
		[field: System.Runtime.Serialization.OptionalField]
		public bool IsLegacyFaceDetectorEnabled { get; set; }

		[field: System.Runtime.Serialization.OptionalField]
		public int LegacyFaceDetectorMode { get; set; }

		/// <summary>The camera's own analysts' settings (CameraBuiltInAnalystSettingsHolder as JSON, $type names kept).</summary>
		[field: System.Runtime.Serialization.OptionalField]
		public string CameraBuiltInAnalystSettingsJson { get; set; }

		/// <summary>The interactive search of older configurations is on (its settings carried to the plug-in's).</summary>
		[field: System.Runtime.Serialization.OptionalField]
		public bool IsLegacyInteractiveSearchEnabled { get; set; }

		public bool IsIOProcessingOn { get; set; }

		public bool IsPTZ { get; set; }

		public List<PtzTour> PTZTours { get; set; }

		public bool ArchiveEnabled { get; set; }

		public SecChannel ConstructSecChannel()
		{
			return this;
		}

		/// <summary>
		/// The channel's sound is recorded to the archive with its video (the archive settings' sound switch).
		/// </summary>
		public bool IsSoundRecOn { get; set; }

		/// <summary>
		/// The channel has an alternative (second) stream beside its main one.
		/// </summary>
		public bool UseAlternativeStream { get; set; }

		/// <summary>
		/// The stream the archive is written from, and the stream the server analyses.
		/// </summary>
		public StreamTypes ArchiveStreamType { get; set; }

		public StreamTypes AnalyseStreamType { get; set; }

		/// <summary>
		/// The archive stream may be switched while the channel runs, so both streams stay wired to the archive.
		/// </summary>
		public bool AllowChangeArchiveStream { get; set; }

		/// <summary>
		/// What the main and the alternative stream are asked for (format, resolution, frame rate).
		/// </summary>
		public SubStreamParameters MainStreamSettings { get; set; }

		public SubStreamParameters AlternativeStreamSettings { get; set; }

		/// <summary>
		/// The channel's streams by their kind (see ChannelStreamsSettings).
		/// </summary>
		public ChannelStreamsSettings StreamsSettings
		{
			get { return new ChannelStreamsSettings(this); }
		}

		/// <summary>What the channel keeps of its streams beyond the main and the alternative one, and every stream's roles.</summary>
		public Dictionary<StreamTypes, ChannelStreamState> StreamStates { get; set; }

		public RotationModes MainStreamRotationMode { get; set; }

		public RotationModes AltStreamRotationMode { get; set; }

		/// <summary>
		/// The decoder choices of the channel's video.
		/// </summary>
		public bool IsUseFFmpegMpeg4 { get; set; }

		public bool IsUseIpp61H264 { get; set; }

		public IppDeinterlacingMethod IppDeinterlacingMethod { get; set; }

		/// <summary>
		/// The scenario actions the channel runs, by the id of the event that starts them.
		/// </summary>
		public Dictionary<Guid, List<ScenarioAction>> EventHandlers { get; set; }

		/// <summary>
		/// The event processor plug-ins attached to the channel, and their settings for it by plug-in id.
		/// </summary>
		public List<Guid> AttachedEventProcessors { get; set; }

		public Dictionary<Guid, byte[]> EventProcessorsSettings { get; set; }

		/// <summary>
		/// The settings of the analytics modules (AnalyticModules) for the channel, by module id.
		/// </summary>
		public Dictionary<Guid, byte[]> AnalystsSettings { get; set; }

		/// <summary>
		/// The channel's number on its device, and the credentials the device is connected with.
		/// </summary>
		public int ChannelNum { get; set; }

		public string Login { get; set; }

		public string Password { get; set; }

		/// <summary>
		/// The device is a recorder or server with several channels, the channel being one of them (ChannelNum).
		/// </summary>
		public bool IsMultiChannelServer { get; set; }

		/// <summary>
		/// Sound is also sent to the device; the device is reached through the HTTP proxy; over IPv6.
		/// </summary>
		public bool IsTransmitSoundOn { get; set; }

		public bool IsUseHttpProxyServer { get; set; }

		public bool IsIpv6Enabled { get; set; }

		// The settings the configuration's REST API reads and sets (078 RestConnectionSettingsApplier,
		// ArchiveSettingsModifier; 081's REST channel mappers).
		public string Description { get; set; }

		public int SoundVolume { get; set; }

		/// <summary>The client decodes the channel's video on the graphics card (null: not set).</summary>
		public bool? IsUseDXVA { get; set; }

		public bool? IsUseAlternativeDecoder { get; set; }

		public bool IsSecureConnectionEnabled { get; set; }

		public ChannelArchiveModes ArchiveMode { get; set; }

		/// <summary>Seconds recorded before and after motion.</summary>
		public int ArcPreMDRecTime { get; set; }

		public int ArcPostMDRecTime { get; set; }

		/// <summary>The archive records at most ArcRecTemp frames a second, independent frames only.</summary>
		public bool ArcRecTempEnabled { get; set; }

		public int ArcRecTemp { get; set; }

		public bool IsUseDeviceArchive { get; set; }

		public bool DeviceArchiveSynchronization { get; set; }

		public bool IsFaceDetectorEnabled { get; set; }

		public bool IsInteractiveSearchEnabled { get; set; }

		public bool IsIndexatorEnabled { get; set; }

		public float MinIxObjWidth { get; set; }

		public float MinIxObjHeight { get; set; }

		public float MaxIxObjWidth { get; set; }

		public float MaxIxObjHeight { get; set; }

		// The camera's perspective (107's CrossCameraStartLinkFinder filters the found objects' heights by it when enabled;
		// 081's camera commands (the analytics-server camera command sets it from the camera's analytics settings) and 065's
		// configuration check read and set it).
		public bool PerspectiveEnable { get; set; }

		public Gardalor.Analysis.PerspectiveSettings PerspectiveSettings { get; set; }

		// The motion detector's settings: its zones, how often it looks (AnalyzeTemp frames a second, the optimized
		// rate or independent frames only) and the smallest object over the whole picture.
		public List<MDZoneDef> Zones { get; set; }

		public MdConfigModes MdConfigMode { get; set; }

		public bool IsUseOprimizedAnalyzeTemp { get; set; }

		public bool IsUseAnalyzeTemp { get; set; }

		public bool UseOnlyIFrame { get; set; }

		public int AnalyzeTemp { get; set; }

		public bool MotionStartEndEventEnabled { get; set; }

		public float MinObjWidth { get; set; }

		public float MinObjHeight { get; set; }

		public void AddZone(MDZoneDef zone)
		{
			Zones.Add(zone);
		}

		public void RemoveZone(MDZoneDef zone)
		{
			Zones.Remove(zone);
		}

		/// <summary>
		/// The device's network ports as the channel's settings keep them (065's GetExternalNetworkPorts: the device
		/// type's port descriptors, each under its port key, with the ports set for the channel laid over them; 078's
		/// RestConnectionSettingsApplier stores them here); null when none were set.
		/// </summary>
		public Dictionary<int, ExternalNetworkPortInfo> ExternalNetworkPorts { get; set; }

		/// <summary>
		/// How the camera service reaches the channel's device, on the ports kept for the channel. The definition keeps
		/// no narrow-band, panoramic, washer, external device or picture correction settings, so the parameters carry none.
		/// </summary>
		public ConnectionParameters ExtractConnectionParameters()
		{
			return new ConnectionParameters(Id, Ip, ChannelNum, DevTypeId, IsMultiChannelServer, false, IsSoundOn, IsTransmitSoundOn,
				Login, Password, IsCamMDEnabled, IsPTZ, IsIOProcessingOn, IsUseHttpProxyServer, ExternalNetworkPorts, null, null, null,
				false, false, IsIpv6Enabled) { EnabledCameraBuiltInAnalystsSettings = GetEnabledCameraBuiltInAnalystsSettings() };
		}

		/// <summary>
		/// The camera's own analysts switched on in the channel's settings (CameraBuiltInAnalystSettingsJson, read
		/// without its $type names: only Id and IsAnalystEnabled are needed here); none when the settings are empty
		/// or unreadable.
		/// </summary>
		private Gardalor.CameraAnalytics.Settings.CameraBuiltInAnalystSettings[] GetEnabledCameraBuiltInAnalystsSettings()
		{
			if (string.IsNullOrEmpty(CameraBuiltInAnalystSettingsJson))
				return null;
			try
			{
				var holder = Newtonsoft.Json.JsonConvert.DeserializeObject<Gardalor.CameraAnalytics.Settings.CameraBuiltInAnalystSettingsHolder>(
					CameraBuiltInAnalystSettingsJson, new Newtonsoft.Json.JsonSerializerSettings { TypeNameHandling = Newtonsoft.Json.TypeNameHandling.None });
				return holder == null || holder.CameraBuiltInAnalystsSettings == null
					? null
					: holder.CameraBuiltInAnalystsSettings.FindAll(s => s != null && s.IsAnalystEnabled).ToArray();
			}
			catch (Newtonsoft.Json.JsonException)
			{
				return null;
			}
		}

		/// <summary>
		/// The parameters of the channel's streams the camera service is built with: the main one, and the
		/// alternative one when the channel uses it.
		/// </summary>
		public SubStreamParameters[] ExtractSubStreamParameters()
		{
			var result = new List<SubStreamParameters>();
			if (MainStreamSettings != null)
				result.Add(MainStreamSettings);
			if (UseAlternativeStream && AlternativeStreamSettings != null)
				result.Add(AlternativeStreamSettings);
			return result.ToArray();
		}

		public AdditionalDecodingInfo GetAdditionalDecodingInfo()
		{
			return new AdditionalDecodingInfo(IsUseFFmpegMpeg4, IsUseIpp61H264, IppDeinterlacingMethod);
		}

		public void RemoveAnalytics(List<Guid> analyticModuleIds)
		{
			AnalyticModules.RemoveAll(analyticModuleIds.Contains);
		}
	}
}
