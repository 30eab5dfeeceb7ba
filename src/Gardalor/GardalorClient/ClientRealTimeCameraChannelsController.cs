/*
 * Owns the client's real-time camera channels keyed by channel id, builds each from the current
 * common config and raises add, remove, start and stop events. GetRealTimeCameraChannel creates
 * channels lazily and AddRtChannel creates them explicitly; the shown methods go through
 * _rtChannelsLocker to reach the dictionary. The constructor subscribes to ConfigOnServerChanged.
 * On each later change the controller compares its previous config snapshot with the new one: info
 * channels follow added and removed servers, and channels rebound to another server have their
 * frame reception and event receiver restarted.
 */
namespace Gardalor.GardalorClient
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using Gardalor.ClientServer;
	using Gardalor.Config;
	using Gardalor.Config.ConfigProviding;
	using Gardalor.IpDevices;
	using CommandProcessor = Gardalor.IpDevices.Commands.CommandProcessor;
	using Gardalor.RealTimeFrameProviding;
	using static SymeZo.CommonConfigExtensions;

	class ClientRealTimeCameraChannelsController : IService, IRtChannelsController, IRtChannelsProvider
	{ 
		/// <summary>
		/// Snapshot of the config seen at the last change notification. It is null until a config
		/// exists, and in that case the first notification only records it.
		/// </summary>
		private CommonConfig _oldCommonConfig;

		private readonly ICommonConfigController _commonConfigReader;
		private readonly ChannelsConfigReader _channelsConfigReader;
		private readonly Dictionary<Guid, RealTimeCameraChannel> _rtChannels;
		private readonly object _rtChannelsLocker = new object();

		#region API

		public ClientRealTimeCameraChannelsController(ICommonConfigController commonConfigReader)
		{
			_commonConfigReader = commonConfigReader;
			_channelsConfigReader = new ChannelsConfigReader(commonConfigReader);

			_commonConfigReader.ConfigOnServerChanged += CommonConfigReaderOnConfigOnServerChanged;

			if (_commonConfigReader.ConfigExists)
			{
				_oldCommonConfig = _commonConfigReader.GetCommonConfig();
			}

			_rtChannels = new Dictionary<Guid, RealTimeCameraChannel>();
		}

		public event Action<Guid> RtChannelAdded;
		public event Action<Guid> RtChannelRemoved;
		public event Action<Guid> RtChannelStoped;
		public event Action<Guid> RtChannelStarted;

		public bool IsRealTimeCameraChannelExist(Guid channelId)
		{
			lock (_rtChannelsLocker)
			{
				return _rtChannels.ContainsKey(channelId);
			}
		}

		public RealTimeCameraChannel GetRealTimeCameraChannel(Guid channelId)
		{
			lock (_rtChannelsLocker)
			{
				if (!_rtChannels.ContainsKey(channelId))
				{
					// Returns null without caching when the config has no such channel, so a later
					// call tries again.
					var rtChannel = CreateRealTimeCameraChannel(channelId);
					if (rtChannel == null)
					{
						return null;
					}

					_rtChannels.Add(channelId, rtChannel);

					// Unlike AddRtChannel, this raises RtChannelAdded while still holding the
					// lock, so its handlers run inside it.
					if (RtChannelAdded != null)
					{
						RtChannelAdded(channelId);
					}
				}

				return _rtChannels[channelId];
			}
		}

		public IEnumerable<RealTimeCameraChannel> GetAllRealTimeCameraChannels()
		{
			// Takes the values under the lock; the list is a copy, so later adds or removes do
			// not change it.
			lock (_rtChannelsLocker)
			{
				return new ReadOnlyCollection<RealTimeCameraChannel>(_rtChannels.Values.ToList());
			}
		}

		public void RemoveAllRtChannels()
		{
			// Ids are collected under the lock and the events are raised after it is released, so
			// RtChannelRemoved handlers run outside the lock.
			var channelIds = new List<Guid>();

			lock (_rtChannelsLocker)
			{
				foreach (var pair in _rtChannels)
				{
					try
					{
						// A failing Dispose is logged and the loop continues, so every channel is
						// still cleared from the dictionary.
						pair.Value.Dispose();
					}
					catch (Exception ex)
					{
						Log.Exception(ex, "RTCC->Dispose in BeforeClientClosed");
					}
					channelIds.Add(pair.Key);
				}

				_rtChannels.Clear();
			}

			foreach (var channelId in channelIds)
			{
				if (RtChannelRemoved != null)
				{
					RtChannelRemoved(channelId);
				}
			}
		}

		public void RemoveRtChannel(System.Guid channelId)
		{
			lock (_rtChannelsLocker)
			{
				if (!_rtChannels.ContainsKey(channelId))
				{
					// An unknown id throws; StopRtChannel wraps this in its own GardalorException.
					throw new GardalorException(string.Format("Попытка удалить не существующий на клиенте канал реального времени с идентификатором {0}.", channelId));
				}

				var ch = _rtChannels[channelId];

				// Removed from the dictionary before Dispose, so a Dispose failure still leaves
				// the channel gone.
				_rtChannels.Remove(channelId);

				try
				{
					ch.Dispose();
				}
				catch (Exception ex)
				{
					Log.Exception(ex, "RTCC->Dispose in BeforeClientClosed");
				}
			}

			if (RtChannelRemoved != null)
			{
				RtChannelRemoved(channelId);
			}
		}

		public void AddRtChannel(Guid channelId)
		{
			lock (_rtChannelsLocker)
			{
				// A duplicate id throws, while an id missing from the config returns quietly with
				// no event.
				if (_rtChannels.ContainsKey(channelId))
				{
					throw new GardalorException(string.Format("Попытка добавить на клиент канал реального времени {0} который уже существует.", channelId));
				}

				var rtChannel = CreateRealTimeCameraChannel(channelId);
				if (rtChannel == null)
				{
					return;
				}

				_rtChannels.Add(channelId, rtChannel);
			}

			// Read into a local after leaving the lock, so the null check and the invocation use
			// the same delegate.
			var evt = RtChannelAdded;
			if (evt == null)
			{
				return;
			}

			evt(channelId);
		}

		public void StartRtChannel(Guid channelId)
		{
			lock (_rtChannelsLocker)
			{
				// Only checks that the channel exists and raises RtChannelStarted; this method
				// starts no stream itself.
				if (!_rtChannels.ContainsKey(channelId))
				{
					throw new GardalorException(string.Format("Попытка запустить на клиене канал реального времени {0} которого не существует.", channelId));
				}
			}

			if (RtChannelStarted != null)
			{
				RtChannelStarted(channelId);
			}
		}

		/// <summary>
		/// Stop means full removal; a missing channel comes back as a wrapped GardalorException,
		/// and RtChannelStoped fires after RtChannelRemoved.
		/// </summary>
		public void StopRtChannel(Guid channelId)
		{
			try
			{
				RemoveRtChannel(channelId);
			}
			catch (GardalorException ex)
			{
				throw new GardalorException(string.Format("Ошибка при попытке остановить канал реального времени {0} на клиенте.", channelId), ex);
			}

			if (RtChannelStoped != null)
			{
				RtChannelStoped(channelId);
			}
		}

		#endregion

		#region Implementation

		private RealTimeCameraChannel CreateRealTimeCameraChannel(Guid channelId)
		{
			// Reads the current config on every call. An id not in the channel list gives null,
			// which callers treat as no channel.
			var chDef = _commonConfigReader.GetCommonConfig().ChannelsConfig.GetChannel(channelId);
			if (chDef == null)
			{
				return null;
			}

			var channel = new RealTimeCameraChannel(chDef.IsProxyEnabled, true);

			var eventReceiver = new ClientEventReceiver(channelId, true);
			channel.EventReceiver = eventReceiver;

			var gcpr = new GeneralConfigParamsReader(_commonConfigReader);
			var msr = new MultiServerConfigReader(_commonConfigReader);

			var cs = CreateCameraServiceProvider(chDef, _channelsConfigReader, channel, gcpr, msr);

			var cp = CreateCommandProcessor(chDef, eventReceiver, cs);

			channel.CommandProcessor = cp;
			channel.CameraService = cs;

			channel.ChannelId = channelId;
			channel.Name = chDef.Name;
			// Motion-detection and ExtraSec streams do not auto-start here, and the audio-only
			// stream is disabled. The checks below can only disable more streams.
			channel.DisableAutoStart(ChannelStreamTypes.MdStream);

			channel.DisableAutoStart(ChannelStreamTypes.ExtraSec);
			channel.DisableStreamType(ChannelStreamTypes.AudioDataOnly);

			#region Запрещаем получение тех потоков, на которых хотим выключить звук

			// A user whose group may not receive the main stream loses SubStreamA and the main
			// sound stream.
			if (NetworkProtocolProvider.CurrentUser != null && NetworkProtocolProvider.CurrentUser.Group != null && NetworkProtocolProvider.CurrentUser.Group.CanReceiveMainStream == false)
			{
				channel.DisableStreamType(ChannelStreamTypes.SubStreamA);
				channel.DisableAutoStart(ChannelStreamTypes.SubStreamA);

				channel.DisableStreamType(ChannelStreamTypes.SoundMainStream);
				channel.DisableAutoStart(ChannelStreamTypes.SoundMainStream);
			}

			if (chDef.IsSoundOn == false)
			{
				channel.DisableStreamType(ChannelStreamTypes.SoundMainStream);
				channel.DisableStreamType(ChannelStreamTypes.SoundAltStream);
			}
			else
			{
				// With sound on, each sound stream stays only if the device type's reference for
				// that stream's format lists it in SupportedStreamTypes. A format with no
				// reference entry leaves the sound stream enabled. Example: a main format whose
				// flags lack SoundMainStream makes the AND zero, so SoundMainStream is disabled.
				if (RtfrReferences.I.RtfrReferences[chDef.DevTypeId].ContainsKey(chDef.MainStreamSettings.StreamFormat))
				{
					if ((RtfrReferences.I.RtfrReferences[chDef.DevTypeId][chDef.MainStreamSettings.StreamFormat].Capabilities.SupportedStreamTypes & ChannelStreamTypes.SoundMainStream) == 0)
						channel.DisableStreamType(ChannelStreamTypes.SoundMainStream);
				}

				if (RtfrReferences.I.RtfrReferences[chDef.DevTypeId].ContainsKey(chDef.AlternativeStreamSettings.StreamFormat))
				{
					if ((RtfrReferences.I.RtfrReferences[chDef.DevTypeId][chDef.AlternativeStreamSettings.StreamFormat].Capabilities.SupportedStreamTypes & ChannelStreamTypes.SoundAltStream) == 0)
						channel.DisableStreamType(ChannelStreamTypes.SoundAltStream);
				}
			}

			#endregion

			#region Запрещаем получение Cam_Motion_Detect

			if (!chDef.IsCamMDEnabled)
			{
				channel.DisableStreamType(ChannelStreamTypes.MdStream);
			}

			#endregion

			return channel;
		}

		private static ICameraServiceProvider CreateCameraServiceProvider(SecChannel chDef, IChannelsConfigReader channelsConfigReader, RealTimeCameraChannel channel,
			IGeneralConfigParamsReader generalConfigParams, IMultiServerConfigReader multiServerConfigReader)
		{
			ICameraServiceProvider cs;

			// Proxied channels get a multicast or proxy provider built from the channel's proxy
			// connection parameters. Other channels get a direct camera service from the device
			// references.
			if (chDef.IsProxyEnabled)
			{
				var multicast = chDef.MulticastEnabled;
				var ch = channelsConfigReader.ExtractProxyConnectionParameters(chDef.Id);

				if (multicast)
				{
					cs = new MulticastCameraServiceProvider(channelsConfigReader.ServerForChannelResolver, generalConfigParams, multiServerConfigReader, ch, chDef.ExtractSubStreamParameters());
					channel.IsMulticast = true;
				}
				else
				{
					cs = new ProxyCameraServiceProvider(channelsConfigReader.ServerForChannelResolver, multiServerConfigReader, ch, chDef.ExtractSubStreamParameters(), AuthInfo.GetCurrent());
				}
			}
			else
			{
				cs = RtfrReferences.I.ConstructCameraService(chDef);
			}

			return cs;
		}		

		private void CommonConfigReaderOnConfigOnServerChanged()
		{
			// With no snapshot yet, the first notification only records the config and compares
			// nothing.
			if (_oldCommonConfig == null)
			{
				_oldCommonConfig = _commonConfigReader.GetCommonConfig();

				return;
			}

			var newCommonConfig = _commonConfigReader.GetCommonConfig();
			
			// Computed from the old snapshot before the snapshot is replaced at the end of this
			// method.
			var movedChannelsToServers = FindReplacedChannelsAndTheirNewServers(_oldCommonConfig, newCommonConfig);

			RemoveUnnecessaryInfoChannels(_oldCommonConfig, newCommonConfig);
			EstablishNecessaryInfoChannels(_oldCommonConfig, newCommonConfig);

			foreach (var chId in movedChannelsToServers.Keys)
			{
				// GetRealTimeCameraChannel creates the channel if it is not yet held, so a moved
				// channel missing from the dictionary is created here before it is restarted.
				GetRealTimeCameraChannel(chId).FullStopReceivingFrames();
				GetRealTimeCameraChannel(chId).FullStartReceivingFrames();

				GetRealTimeCameraChannel(chId).EventReceiver.Stop();
				GetRealTimeCameraChannel(chId).EventReceiver.Start();

				InfoChannelsInitializeController.CreateCameraMotionDetectionAreasInvalidated(chId).EventHandle();
			}

			_oldCommonConfig = newCommonConfig;
		}

		private static Dictionary<Guid, SecServer> FindReplacedChannelsAndTheirNewServers(CommonConfig commonConfigOld, CommonConfig commonConfigNew)
		{
			var channelsReplaced = new Dictionary<Guid, SecServer>();

			// Uses the old channel list as index keys for both binding maps; channels absent
			// from the new config are skipped.
			foreach (var ch in commonConfigOld.ChannelsConfig.SecChannels)
			{
				// Channels dropped from the new config are skipped, and both ChannelsBindings maps
				// are indexed by id for the rest. Example: a channel X bound to S1 before and to
				// S2 now maps X to the new config's S2 server object.
				if (commonConfigNew.ChannelsConfig.GetChannel(ch.Id) == null)
				{
					continue;
				}
				if (commonConfigOld.ChannelsBindings[ch.Id].ServerId != commonConfigNew.ChannelsBindings[ch.Id].ServerId)
				{
					channelsReplaced.Add(ch.Id, commonConfigNew.GetServer(commonConfigNew.ChannelsBindings[ch.Id].ServerId));
				}
			}

			return channelsReplaced;
		}

		private static void EstablishNecessaryInfoChannels(CommonConfig commonConfigOld, CommonConfig commonConfigNew)
		{
			foreach (var server in commonConfigNew.Servers)
			{
				// A server present only in the new config gets an info channel established.
				if (commonConfigOld.GetServerOrNull(server.Id) == null)
				{
					InfoChannelsInitializeController.EstablishInfoChannelForServer(server.Id, commonConfigNew, AuthInfo.CreateFromStrings("root", ""));
				}
			}
		}

		private static void RemoveUnnecessaryInfoChannels(CommonConfig commonConfigOld, CommonConfig commonConfigNew)
		{
			foreach (var server in commonConfigOld.Servers)
			{
				// A server gone from the new config has its info channel removed. The change
				// handler runs this before EstablishNecessaryInfoChannels.
				if (commonConfigNew.GetServerOrNull(server.Id) == null)
				{
					InfoChannelsInitializeController.RemoveInfoChannelForServerWithId(server.Id);
				}
			}
		}

		private CommandProcessor CreateCommandProcessor(SecChannel chDef, ClientEventReceiver er, ICameraServiceProvider cameraService)
		{
			CommandProcessor cp;

			// Proxied channels get a ProxyCommandProcessor. Direct channels get a
			// DestinationCommandProcessor wired to the event receiver and, when the config flags
			// them, to the camera service's PTZ and digital-output controllers.
			if (chDef.IsProxyEnabled)
			{
				cp = new ProxyCommandProcessor(NetworkProtocolProvider.CurrentUser.GetAuthInfo(), _channelsConfigReader.ServerForChannelResolver);
			}
			else
			{
				cp = new DestinationCommandProcessor(NetworkProtocolProvider.CurrentUser.GetAuthInfo(), _channelsConfigReader.ServerForChannelResolver);
				cp.IpDeviceCommandsService.EventReceiver = er;

				if (chDef.IsPTZ)
				{
					cp.IpDeviceCommandsService.SetPtzController(cameraService.GetPtzController(), chDef.PTZTours, chDef.MainStreamRotationMode, chDef.AltStreamRotationMode);
				}

				if (chDef.IsIOProcessingOn)
				{
					cp.IpDeviceCommandsService.SetDigitalOutputController(cameraService.GetDigitalOutputsController());
				}
			}

			return cp;
		}

		#endregion
	}
}
